/*
 * Exposes a slot's serialized icon and rect transform so other code can fill and place it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.FFA
{
    public class FFASlotTemplate : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private RectTransform _transform;

        public Image Icon => _icon;

        public RectTransform Transform => _transform;
    }
}
