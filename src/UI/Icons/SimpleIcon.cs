/*
 * Plain icon implementation: sprite, colour and raycast target are passed straight to the single
 * assigned Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Icons
{
    public class SimpleIcon : AbstractIcon
    {
        [SerializeField] private Image _icon;

        public override bool RaycastTarget
        {
            get => _icon.raycastTarget;
            set => _icon.raycastTarget = value;
        }

        public override void SetSprite(Sprite sprite)
        {
            _icon.sprite = sprite;
        }

        public override void SetColor(Color color)
        {
            _icon.color = color;
        }
    }
}
