/*
 * Fades a button's child graphics between their original colours when selected and a tinted
 * version when deselected. Awake records every graphic's colour, inactive children included, as
 * the selected palette. It multiplies that by _deselectedTint for the deselected one and starts
 * deselected.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Buttons
{
    [RequireComponent(typeof(Button))]
    public class SimpleToggle : MonoBehaviour
    {
        [SerializeField] private Color _deselectedTint;

        private Graphic[] _graphics;
        private Color[] _selected;
        private Color[] _deselected;

        private bool _isSelected;
        private Button _button;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Tweens only on an actual change; setting the current value does nothing.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    Change(value);
                }
            }
        }

        private void Awake()
        {
            _button = GetComponent<Button>();
            _graphics = GetComponentsInChildren<Graphic>(true);
            _selected = _graphics.Select(x => x.color).ToArray();
            // Colour multiplication is per channel: white times (0.5, 0.5, 0.5, 1) gives mid grey
            // with alpha unchanged.
            _deselected = _selected.Select(x => x * _deselectedTint).ToArray();
            // _isSelected is already false here, so the visuals and the field start in agreement.
            Change(false);
        }

        private void Change(bool selected)
        {
            for (int i = 0; i < _graphics.Length; i++)
            {
                // Each graphic tweens to its own stored colour over 0.35 s with an OutSine ease.
                _graphics[i]
                    .DOColor(selected ? _selected[i] : _deselected[i], 0.35f)
                    .SetEase(Ease.OutSine)
                    .Play()
                    ;
            }
        }

        public void AddListener(UnityEngine.Events.UnityAction call)
        {
            // Fetches the button if AddListener is called before Awake has run.
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }

            _button.onClick.AddListener(call);
        }
    }
}
