/*
 * Shows one set of galaxy coordinates as a selectable tile with an icon, a short league name, a
 * localized type label and a frame coloured by coordinates type. Callers either pass saved
 * coordinates data, whose settings id is resolved through the galaxy exploration settings, or pass
 * settings directly. Both paths end in UpdateCoordinatesContent. Select and Unselect swap between
 * the plain and selected frames. OnClick raises Clicked with the panel itself, so a listener can
 * tell which tile was pressed.
 */
using System;
using GalaxyExploration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.GalacticExploration
{
    public class GalaxyCoordinatesPanel : MonoBehaviour
    {
        [SerializeField] private Image _frame;
        [SerializeField] private Image _selectedFrame;
        [SerializeField] private Image _icon;
        [SerializeField] private Text _leagueLabel;
        [SerializeField] private Text _typeLabel;
        
        [Inject] private readonly Settings _settings;
        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly ImageFactory _imageFactory;
        [Inject] private readonly Leagues.LeagueService _leagueService;

        /// <summary>
        /// Sprite and frame colour present at Awake, used as fallbacks when the coordinates have no
        /// icon or no type settings.
        /// </summary>
        private Sprite _defaultIcon;
        private Color _defaultFrameColor;

        public event Action<GalaxyCoordinatesPanel> Clicked;

        public GalacticCoordinatesData CoordinatesData { get; private set; }
        public GalacticCoordinatesSettings CoordinatesSettings { get; private set; }

        public void OnClick()
        {
            Clicked?.Invoke(this);
        }

        public void SetCoordinatesData(GalacticCoordinatesData coordinatesData)
        {
            CoordinatesData = coordinatesData;
            SetCoordinatesSettings(_settings.GalaxyExploration.GetCoordinatesSettings(coordinatesData.SettingsId));
        }

        public void SetCoordinatesSettings(GalacticCoordinatesSettings settings)
        {
            CoordinatesSettings = settings;
            UpdateCoordinatesContent();
        }
        
        public void Select()
        {
            _frame.gameObject.SetActive(false);
            _selectedFrame.gameObject.SetActive(true);
        }
        
        public void Unselect()
        {
            _selectedFrame.gameObject.SetActive(false);
            _frame.gameObject.SetActive(true);
        }

        /// <summary>
        /// Stores the prefab's sprite and frame colour before content updates overwrite them.
        /// </summary>
        private void Awake()
        {
            _defaultIcon = _icon.sprite;
            _defaultFrameColor = _frame.color;
        }
        
        private void UpdateCoordinatesContent()
        {
            // The type settings may be null. In that case a null localization key is passed on and
            // the frame falls back to the default colour.
            GalaxyCoordinatesTypeSettings galaxyCoordinatesTypeSettings =
                _settings.GalaxyExploration.GetCoordinatesTypeSettings(CoordinatesSettings.Type);

            // A null sprite from the factory falls back to the stored default icon.
            _icon.sprite = _imageFactory.GetGalaxyCoordinatesIcon(CoordinatesSettings.IconId) ?? _defaultIcon;
            _leagueLabel.text = _leagueService.GetShortLeagueName(CoordinatesSettings.LeagueId);
            _typeLabel.text = _localizer.Convert(galaxyCoordinatesTypeSettings?.LocalizationKey);
            _frame.color = galaxyCoordinatesTypeSettings?.Color ?? _defaultFrameColor;
        }
    }
}
