/*
 * Builds and switches the cheat panel's tabs. Init creates one CheatTab and one CheatTabButton for
 * each CheatTabType value whose name lacks "Column", puts the buttons in this object's
 * ToggleGroup, and indexes both by type. SwitchTab always records the requested tab, but acts only
 * after Init; Start applies the recorded tab, which is Common by default.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Cheats
{
    public class CheatTabControl : MonoBehaviour
    {
        public CheatTab this[CheatTabType type] => _tabs[type];

        [SerializeField] private RectTransform _tabButtonsParent;
        [SerializeField] private CheatTabButton _tabButtonPrefab;

        [SerializeField] private RectTransform _tabsParent;
        [SerializeField] private CheatTab _tabPrefab;

        private CheatTabType _current = CheatTabType.Common;

        private readonly Dictionary<CheatTabType, CheatTab> _tabs
            = new Dictionary<CheatTabType, CheatTab>();
        
        private readonly Dictionary<CheatTabType, CheatTabButton> _tabButtons
            = new Dictionary<CheatTabType, CheatTabButton>();

        private bool _isInitialized;

        private ToggleGroup _toggleGroup;

        private void Start()
        {
            SwitchTab(_current);
        }

        public void Init()
        {
            _toggleGroup = GetComponent<ToggleGroup>();
            _isInitialized = true;
            
            // Values named with "Column" are layout flags read by CheatTab, not tabs, so they are
            // skipped.
            var cheatTypes = System.Enum.GetValues(typeof(CheatTabType))
                .Cast<CheatTabType>().Where(x => !x.ToString().Contains("Column")).ToList();
            foreach (var cheatType in cheatTypes)
            {
                var tab = Instantiate(_tabPrefab, _tabsParent);
                tab.TabType = cheatType;
                
                var button = Instantiate(_tabButtonPrefab, _tabButtonsParent);
                button.TabType = cheatType;
                button.SetToggleGroup(_toggleGroup);
                _tabs[cheatType] = tab;
                _tabButtons[cheatType] = button;
            }
        }

        public void SwitchTab(CheatTabType tabType)
        {
            _current = tabType;
            if (!_isInitialized)
            {
                return;
            }

            // A type with no created tab, such as a Column value, throws KeyNotFoundException.
            // Once the button's listener is attached, turning it on calls SwitchTab again with the
            // same type; that nested call finds the toggle already on and stops.
            _tabButtons[tabType].Activate();
            
            foreach (var tab in _tabs.Values)
            {
                tab.SetActive(tab.TabType == tabType);
            }
        }
    }
}
