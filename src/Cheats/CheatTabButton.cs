/*
 * Toggle that selects a cheat tab: when switched on, it asks the parent CheatTabControl to show
 * its TabType. Setting TabType renames the GameObject and updates the label. SetToggleGroup
 * assigns a group, but Start replaces it with the ToggleGroup found among the parents.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cheats
{ 
    [ExecuteInEditMode]
    [RequireComponent(typeof(Toggle))]
    public class CheatTabButton : MonoBehaviour
    {
        public CheatTabType TabType
        {
            get => _tabType;
            set
            {
                _tabType = value;
                name = $"{_tabType}TabButton";

                var text = GetComponentInChildren<Text>();
                if (text != null)
                {
                    text.text = _tabType.ToString();
                }
            }
        }

        [SerializeField] private CheatTabType _tabType;
        private Toggle _toggle;
        
        private CheatTabControl _tabControl;

        private void Awake()
        {
            _toggle = GetComponent<Toggle>();
        }

        private void Start()
        {
            _toggle.onValueChanged.AddListener(OnSelect);

            _toggle.group = GetComponentInParent<ToggleGroup>();
            _tabControl = GetComponentInParent<CheatTabControl>();
            GetComponentInChildren<Text>(true).text = TabType.ToString();
        }

        private void OnSelect(bool selected)
        {
            if (selected && _tabControl != null)
            {
                _tabControl.SwitchTab(TabType);
            }
        }

        public void SetToggleGroup(ToggleGroup toggleGroup)
        {
            _toggle = GetComponentInChildren<Toggle>(true);
            _toggle.group = toggleGroup;
        }

        public void Activate()
        {
            // isOn is set only when the toggle is off, so an already selected button does not fire
            // onValueChanged again. Before Start no listener is attached yet, so no tab switch
            // follows.
            if (!_toggle.isOn)
            {
                _toggle.isOn = true;
            }
        }
    }
}
