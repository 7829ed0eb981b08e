/*
 * Displays a galaxy coordinates entry as an icon, a short league name and a localized type label,
 * and opens the galaxy info popup when clicked. SetGalacticCoordinates stores the settings that
 * the click handler later passes to the popup, so it should be called before the icon can be
 * clicked.
 */
using System;
using GalaxyExploration;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Icons
{
    public class GalaxyCoordinateIcon : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _leagueLabel;
        [SerializeField] private Text _typeLabel;

        [Inject] private readonly Settings _settings;
        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly ImageFactory _imageFactory;
        [Inject] private readonly Leagues.LeagueService _leagueService;
        [Inject] private PopupManager _popupManager;

        private GalacticCoordinatesSettings _coordinatesSettings;
        
        public void SetGalacticCoordinates(GalacticCoordinatesSettings coordinatesSettings)
        {
            _coordinatesSettings = coordinatesSettings;
            GalaxyCoordinatesTypeSettings galaxyCoordinatesTypeSettings =
                _settings.GalaxyExploration.GetCoordinatesTypeSettings(coordinatesSettings.Type);

            // The icon image may be left unassigned. When it is present, it takes the factory's
            // sprite as is, with no fallback sprite.
            if (_icon != null)
            {
                _icon.sprite = _imageFactory.GetGalaxyCoordinatesIcon(coordinatesSettings.IconId);
            }

            _leagueLabel.text = _leagueService.GetShortLeagueName(coordinatesSettings.LeagueId);
            // Missing type settings pass a null key to the localizer.
            _typeLabel.text = _localizer.Convert(galaxyCoordinatesTypeSettings?.LocalizationKey);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _popupManager.ShowGalaxyInfoPopup(_coordinatesSettings);
        }
    }
}
