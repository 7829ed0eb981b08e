/*
 * Reward card for galactic coordinates. Setup accepts only that resource type, looks up the
 * coordinates settings by the resource's item id, shows the short name of that settings' league,
 * fills the shared card fields and returns the settings. Clicking the button opens the galaxy info
 * popup for the settings from the most recent Setup.
 */
using System;
using GalaxyExploration;
using UI.Buttons;
using UI.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Rewards
{
    public class ClassGalaxyRewardItem : BaseClassRewardItem
    {
        [SerializeField]
        private EnhancedButton _button;
        
        [SerializeField]
        private Text _leagueName;
       
        private GalacticCoordinatesSettings _settings;

        [Zenject.Inject]
        private readonly PopupManager _popupManager;

        [Zenject.Inject]
        private readonly Leagues.LeagueService _leagueService;
       
        private void Awake()
        {
            // The listener is added in Awake, so a click before Setup passes null settings to the
            // popup.
            _button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            _popupManager.ShowGalaxyInfoPopup(_settings);
        }

        public GalacticCoordinatesSettings Setup(GameResources.GameResource resource)
        {
            if (resource.GameResourceType != GameResources.GameResourceType.GalacticCoordinates)
            {
                // Any other resource type throws here, so callers must send only coordinates to
                // this card.
                throw new ArgumentNullException("type", "Only GalacticCoordinates allowed!");
            }
            var data = _gameResourceService.GetResourceVisualData(resource, true);

            _settings = Settings.GalaxyExploration.GetCoordinatesSettings(resource.ItemId);
            
            _leagueName.text = _leagueService.GetShortLeagueName(_settings.LeagueId);

            SetupInternal(resource, data, true);

            return _settings;
        }
    }
}
