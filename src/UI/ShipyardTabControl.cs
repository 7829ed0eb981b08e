/*
 * Switches between the shipyard tabs found among its children, including inactive ones. It
 * activates the tabs whose type matches and deactivates the rest.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenject;

namespace UI
{
    public class ShipyardTabControl : MonoBehaviour
    {
        private IShipyardTab[] _shipyardTabs;
        private ShipyardTabType _current;
        public ShipyardTabType Current
        {
            get => _current;
            private set
            {
                // The event is sent only on an actual change, and before SwitchTab toggles the tab
                // objects, so listeners still see the old tabs active.
                if (_current != value)
                {
                    ShipyardTabType previous = _current; 
                    _current = value;
                    EventManager.Send(new ShipyardTabActivated(value, previous));
                }
            }
        }

        private void Awake()
        {
            _shipyardTabs = GetComponentsInChildren<IShipyardTab>(true);
        }
        
        public void SwitchTab(ShipyardTabType newTab)
        {
            Current = newTab;

            foreach (IShipyardTab tab in _shipyardTabs.Where(x => x != null))
            {
                if (tab.Type == newTab)
                {
                    tab.SetActive(true);
                    continue;
                }

                tab.SetActive(false);
            }
        }
    }
}
