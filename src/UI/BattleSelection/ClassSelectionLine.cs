/*
 * Colors a row icon with either the selected or the normal color, both set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.BattleSelection
{
    public class ClassSelectionLine : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Color _normalColor;
        [SerializeField] private Color _selectedColor;

        public void Init(bool selected)
        {
            _icon.color = selected ? _selectedColor : _normalColor;
        }
    }
}
