/*
 * Shows a sellable panel for each owned ship scheme with a count above zero, and rebuilds the
 * whole list whenever the player's scheme data reports a change.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using UI.ShipScheme;
using UnityEngine;
using Zenject;

namespace UI.Popup
{
    public class SellSchemesPopup : Popup
    {
        [SerializeField] private SellableSchemePanel _panelPrefab;
        [SerializeField] private Transform _panelsParent;

        [Inject] private readonly PlayerData _playerData;
        [Inject] private IInstantiator _instantiator;

        private readonly List<SellableSchemePanel> _panels = new List<SellableSchemePanel>();

        private void Start()
        {
            _playerData.ShipSchemesDataChanged += OnShipSchemesDataChanged;
            CreatePanels();
        }

        private void OnDestroy()
        {
            _playerData.ShipSchemesDataChanged -= OnShipSchemesDataChanged;
        }

        /// <summary>
        /// Destroys the current panels and clears the list before building new ones, so a rebuild
        /// does not keep stale panels.
        /// </summary>
        private void CreatePanels()
        {
            foreach (var panel in _panels)
            {
                Destroy(panel.gameObject);
            }

            _panels.Clear();
            
            // Schemes with a zero count get no panel.
            foreach (var data in _playerData.ShipSchemes.Schemes.Where(s => s.Count > 0))
            {
                var panel = _instantiator.Instantiate<SellableSchemePanel>(_panelPrefab, _panelsParent);
                panel.Setup(data);
                _panels.Add(panel);
            }
        }

        /// <summary>
        /// Any change rebuilds everything; the passed data is not used.
        /// </summary>
        private void OnShipSchemesDataChanged(ShipSchemesData obj)
        {
            CreatePanels();
        }
    }
}
