/*
 * A UI hex cell that shows highlight states by setting its image colour and alpha. SetGrid parents
 * it to a grid, and SetCoords places it there by scaling hex coordinates by Size and snapping to
 * quarter units. Awake caches the RectTransform that SetGrid and SetCoords move.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Campaign
{
    public class SimpleHex : MonoBehaviour
    {
        public readonly Color FullColor = Color.white;
        public readonly Color HalfColor = new Color(1, 1, 1, 0.4f);
        public readonly Color ZeroColor = new Color(1, 1, 1, 0);

        [SerializeField] private Color _availableStateColor;
        [SerializeField] private Image _hexImage;

        /// <summary>
        /// Fixed spacing factor that turns hex coordinate positions into grid units.
        /// </summary>
        public static float Size
        {
            get { return 71.5f; }
        }

        public HexCoord Coords { get; private set; }

        private RectTransform Transform { get; set; }

        private void Awake()
        {
            Transform = GetComponent<RectTransform>();
            // Cells start at 0.4 alpha until something highlights them.
            Lowlight();
        }

        public bool RaycastTarget
        {
            get { return _hexImage.raycastTarget; }
            set { _hexImage.raycastTarget = value; }
        }

        public void Highlight()
        {
            _hexImage.color = FullColor;
        }

        public void Lowlight()
        {
            _hexImage.color = HalfColor;
        }

        public void SetAvailableStateColor()
        {
            _hexImage.color = _availableStateColor;
        }

        public void SetCoords(int x, int y)
        {
            SetCoords(new HexCoord(x, y));
        }

        public void SetGrid(RectTransform gridTransform)
        {
            // Passing false keeps the local layout values instead of the world position, and the
            // scale is reset to one.
            Transform.SetParent(gridTransform, false);
            Transform.localScale = new Vector3(1, 1, 1);
        }

        /// <summary>
        /// Virtual, so subclasses can react to a coordinate change; the position always follows the
        /// stored coordinates.
        /// </summary>
        protected virtual void SetCoords(HexCoord coords)
        {
            Coords = coords;
            SetPosition(Coords.Position() * Size);
        }

        private void SetPosition(Vector2 position)
        {
            // Snaps to the nearest quarter unit: 35.6 becomes 142.4, rounds to 142, then 35.5.
            position.x = Mathf.RoundToInt(position.x * 4) / 4f;
            position.y = Mathf.RoundToInt(position.y * 4) / 4f;
            Transform.anchoredPosition3D = position;
        }
    }
}
