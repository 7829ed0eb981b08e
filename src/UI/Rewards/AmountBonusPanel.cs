/*
 * Shows a bonus amount as the prefix followed by the number, and on Awake copies a reference
 * rect's width and height into a layout element's minimum size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Rewards
{
    public class AmountBonusPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _amount;

        [SerializeField]
        private LayoutElement _setMinWidthAndHeight;

        [SerializeField]
        private RectTransform _targetSize;

        [SerializeField]
        private string _prefix = "+";

        /// <summary>
        /// The rect is read once here, so later size changes of _targetSize are not copied into the
        /// minimum size.
        /// </summary>
        private void Awake()
        {
            var rect = _targetSize.rect;
            _setMinWidthAndHeight.minWidth = rect.width;
            _setMinWidthAndHeight.minHeight = rect.height;
        }

        public void SetAmount(int value)
        {
            // With the default prefix, a value of 5 shows as "+5".
            _amount.text = _prefix + value;
        }
    }
}
