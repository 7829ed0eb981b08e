// Stand-in for the engine's rendering components: UnityEngine.Renderer, SpriteRenderer, LineRenderer, MeshFilter, TextMesh, Light, ParticleSystem and Gizmos (engine not available here; nothing is drawn, values are kept).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material _sharedMaterial;
        [NonSerialized] private bool _ownsMaterial;

        public bool enabled { get => _enabled; set => _enabled = value; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set
            {
                _sharedMaterial = value;
                _ownsMaterial = false;
            }
        }

        // The first read gives this renderer its own copy of the shared material, as the engine does.
        public Material material
        {
            get
            {
                if (!_ownsMaterial)
                {
                    _sharedMaterial = _sharedMaterial is null ? new Material(Shader.Find("Sprites/Default")) : Instantiate(_sharedMaterial);
                    _ownsMaterial = true;
                }
                return _sharedMaterial;
            }
            set
            {
                _sharedMaterial = value;
                _ownsMaterial = true;
            }
        }

        /// <summary>
        /// Gives a zero-size box at the transform's position for any renderer that does not
        /// override it, LineRenderer included. Unity's box covers what the renderer draws.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // The world box around the eight transformed corners of a local box.
        internal Bounds WorldBounds(Bounds local)
        {
            var t = transform;
            var min = local.min;
            var max = local.max;
            var result = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (var i = 1; i < 8; i++)
            {
                result.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            }
            return result;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public override Bounds bounds => sprite is null ? base.bounds : WorldBounds(sprite.bounds);
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        // Gizmos are editor drawing; there is no editor view here.
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public sealed class ParticleSystem : Component
    {
        private float _startSize = 1f;
        private float _startLifetime = 5f;
        private MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        [NonSerialized] private bool _playing = true;
        [NonSerialized] private bool _paused;
        [NonSerialized] private float _time;

        public bool isPlaying => _playing && !_paused && gameObject.activeInHierarchy;
        /// <summary>
        /// Changes only through this setter in this stub, whereas Unity advances it while the
        /// system plays.
        /// </summary>
        public float time { get => _time; set => _time = value; }
        public MainModule main => new MainModule(this);

        public void Play()
        {
            _playing = true;
            _paused = false;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Pause()
        {
            if (_playing)
            {
                _paused = true;
            }
        }

        // Particles are neither simulated nor drawn, so there is nothing to clear or emit.
        public void Clear(bool withChildren = true)
        {
        }

        public void Emit(int count)
        {
        }

        public void Emit(EmitParams emitParams, int count)
        {
        }

        public struct MainModule
        {
            private readonly ParticleSystem _owner;

            internal MainModule(ParticleSystem owner)
            {
                _owner = owner;
            }

            public float startSizeMultiplier { get => _owner._startSize; set => _owner._startSize = value; }
            public float startLifetimeMultiplier { get => _owner._startLifetime; set => _owner._startLifetime = value; }
            public MinMaxGradient startColor { get => _owner._startColor; set => _owner._startColor = value; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            private Color _color;

            public MinMaxGradient(Color color)
            {
                _color = color;
            }

            public Color color { get => _color; set => _color = value; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
        }
    }
}
