// Stand-in for the engine's rendering assets: UnityEngine.Texture, Texture2D, Sprite, Shader, Material, Mesh and the texture format enums (engine not available here; nothing is drawn, values are kept).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class Texture : Object
    {
        private protected int _width;
        private protected int _height;

        public int width => _width;
        public int height => _height;
    }

    public sealed class Texture2D : Texture
    {
        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
        }
    }

    public sealed class Sprite : Object
    {
        private Texture2D _texture;
        private Rect _rect;
        private Vector2 _pivot;
        private float _pixelsPerUnit = 100f;

        private Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                _texture = texture,
                _rect = rect,
                _pivot = pivot,
                _pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f,
                name = texture != null ? texture.name : ""
            };
        }
        public Rect rect => _rect;

        public Bounds bounds
        {
            get
            {
                var size = new Vector2(_rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit);
                var center = new Vector2((0.5f - _pivot.x) * size.x, (0.5f - _pivot.y) * size.y);
                return new Bounds(center, new Vector3(size.x, size.y, 0f));
            }
        }

        // A sprite is a single quad: bottom-left, top-left, top-right, bottom-right.
        public Vector2[] vertices
        {
            get
            {
                var b = bounds;
                return new[]
                {
                    new Vector2(b.min.x, b.min.y), new Vector2(b.min.x, b.max.y),
                    new Vector2(b.max.x, b.max.y), new Vector2(b.max.x, b.min.y)
                };
            }
        }

        /// <summary>
        /// Unity gives the sprite's own mesh triangles; this stub always gives the two triangles of
        /// one quad.
        /// </summary>
        public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };

        public Vector2[] uv
        {
            get
            {
                float w = _texture != null && _texture.width > 0 ? _texture.width : Math.Max(1f, _rect.width);
                float h = _texture != null && _texture.height > 0 ? _texture.height : Math.Max(1f, _rect.height);
                float x0 = _rect.xMin / w, x1 = _rect.xMax / w, y0 = _rect.yMin / h, y1 = _rect.yMax / h;
                return new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
            }
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out var id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }

        // There are no shader assets here, so every name resolves to one shared Shader of that name.
        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name it cannot find, whereas this stub never
            // returns null.
            if (!_shaders.TryGetValue(name, out var shader))
            {
                shader = new Shader { name = name };
                _shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private Dictionary<int, float> _floats = new Dictionary<int, float>();
        private Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        private Vector2 _mainTextureScale = new Vector2(1f, 1f);

        private Material()
        {
        }

        public Material(Shader shader)
        {
            name = shader != null ? shader.name : "";
        }

        public Color color
        {
            get => _colors.TryGetValue(ColorId, out var c) ? c : Color.white;
            set => _colors[ColorId] = value;
        }

        public Vector2 mainTextureScale { get => _mainTextureScale; set => _mainTextureScale = value; }

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;

        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out var value) ? value : 0f;

        public void SetTexture(string name, Texture value) => _textures[Shader.PropertyToID(name)] = value;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private int[] _triangles = new int[0];
        private Vector2[] _uv = new Vector2[0];
        private Vector3[] _normals = new Vector3[0];

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])(value ?? new int[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }

        // Nothing here reads a mesh's bounds.
        public void RecalculateBounds()
        {
        }
    }
}
