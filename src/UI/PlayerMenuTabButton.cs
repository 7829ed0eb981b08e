/*
 * Menu button that asks PlayerMenu to switch to its configured tab flags when clicked and shows
 * whether it is selected. It updates its sprite and extra objects once in Awake from the current
 * tab, and then on every TabChanged.
 */
using UnityEngine.UI;
using UnityEngine;
using Zenject;


namespace UI
{
    [RequireComponent(typeof(Button), typeof(Image))]
    public class PlayerMenuTabButton : MonoBehaviour
    {
        [SerializeField, EnumFlags] private PlayerMenuTabType _tabs = default;
        [SerializeField] private Sprite _normal = default;
        [SerializeField] private Sprite _selected = default;
        [SerializeField] private GameObject[] _activate = default;

        [Inject] private PlayerMenu _playerMenu = default;
        private Image _targetImage = default;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
            _targetImage = GetComponent<Image>();
            OnTabChanged(_playerMenu.CurrentTab);
            _playerMenu.TabChanged += OnTabChanged;
        }

        private void OnDestroy()
        {
            _playerMenu.TabChanged -= OnTabChanged;
        }

        private void OnTabChanged(PlayerMenuTabType tab)
        {
            // Selected when the current tab shares any bit with this button's flags, so a button
            // with several flags lights up for each of those tabs.
            bool isSelected = (tab & _tabs) != 0;

            // The sprite is changed only when both sprites are assigned; otherwise the image keeps
            // its sprite.
            if (_normal != null && _selected != null)
            {
                _targetImage.sprite = isSelected ? _selected : _normal;
            }

            foreach (var go in _activate)
            {
                go.SetActive(isSelected);
            }
        }

        private void OnClick()
        {
            _playerMenu.Switch(_tabs);
        }
    }
}
