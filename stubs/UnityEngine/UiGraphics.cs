// Stand-in for the engine's UnityEngine.UI graphics: Graphic, Image, RawImage, Text, mesh effects, VertexHelper, Mask, GraphicRaycaster (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        private Color m_RendererColor = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        public virtual Material material
        {
            get => m_Material;
            set
            {
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Empty here, as is SetMaterialDirty. The engine's versions register the graphic for a
        /// mesh or material rebuild, so color, text and material changes never rebuild anything in
        /// this stub.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        // Sets at once the renderer tint that the engine would fade to (the Graphic's own color is left alone).
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (useRGB)
            {
                m_RendererColor.r = targetColor.r;
                m_RendererColor.g = targetColor.g;
                m_RendererColor.b = targetColor.b;
            }
            if (useAlpha)
            {
                m_RendererColor.a = targetColor.a;
            }
        }

        /// <summary>
        /// Sets the alpha at once and ignores duration. The engine fades it over time.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => m_RendererColor.a = alpha;

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        /// <summary>
        /// Only Simple exists here. The engine also has Sliced, Tiled and Filled.
        /// </summary>
        public enum Type { Simple }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private int m_FillOrigin;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Math.Clamp(value, 0f, 1f); }
        public int fillOrigin { get => m_FillOrigin; set => m_FillOrigin = value; }

        public void SetNativeSize()
        {
            var active = overrideSprite;
            if (active == null)
            {
                return;
            }
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Takes the size straight from the sprite's pixel rect. The engine divides it by the
            // image's pixels-per-unit ratio.
            rectTransform.sizeDelta = new Vector2(active.rect.width, active.rect.height);
        }
    }

    public class Text : MaskableGraphic
    {

        [SerializeField] protected string m_Text = "";
        [SerializeField] private int m_FontSize = 14;

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value ?? "";
                SetVerticesDirty();
            }
        }

        public int fontSize { get => m_FontSize; set => m_FontSize = value; }

        public override string ToString() => $"{name} (Text: \"{m_Text}\")";
    }

    public interface IMeshModifier
    {
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        /// <summary>
        /// Adds no vertices. The engine's Shadow appends an offset, tinted copy of the mesh.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }

    public class VertexHelper
    {
        private readonly List<UIVertex> _vertices = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _vertices.Count;

        public void Clear()
        {
            _vertices.Clear();
            _indices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = _vertices[i];

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => _vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            var offset = _vertices.Count;
            _vertices.AddRange(verts);
            _indices.AddRange(indices.Select(i => i + offset));
        }
    }

    /// <summary>
    /// Clips nothing. The engine's Mask limits children to this graphic's shape.
    /// </summary>
    public class Mask : UIBehaviour
    {
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera => RectTransformUtility.CanvasCamera(GetComponent<Canvas>());
    }
}

// BattleResultPopup imports this namespace and uses nothing from it.
namespace UnityEngine.UI.Extensions
{
    public static class UIExtensionsNamespace
    {
    }
}
