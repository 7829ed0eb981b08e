/*
 * Button that starts a scan of the chosen galaxy coordinates. SetCoordinatesData looks up the
 * settings by id and refreshes the label. The label shows the scan cost in the default color, or
 * in the not-enough color when energy falls short. A click opens the scan popup when energy is
 * enough and the refill popup otherwise.
 */
using GalaxyExploration;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.GalacticExploration
{
    [RequireComponent(typeof(Button))]
    public class ScanGalaxyButton : MonoBehaviour
    {
        [SerializeField] private Text _energyLabel;
        [SerializeField] private Color _notEnoughEnergyTextColor = Color.red;
        [SerializeField] private CanvasGroup _parentPopupCanvasGroup;
        [Inject] private GalaxyExplorationService _galaxyExplorationService;
        [Inject] private PopupManager _popupManager;
        [Inject] private readonly Settings _settings;
        
        private GalacticCoordinatesSettings _coordinatesSettings;
        private GalacticCoordinatesData _coordinatesData;
        private Color _energyDefaultTextColor;

        private void Awake()
        {
            // Captured in Awake before any Refresh recolors the label, so it holds the prefab's
            // color.
            _energyDefaultTextColor = _energyLabel.color;
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        public void SetCoordinatesData(GalacticCoordinatesData data)
        {
            _coordinatesData = data;
            _coordinatesSettings = _settings.GalaxyExploration.GetCoordinatesSettings(data.SettingsId);
            Refresh();
        }

        /// <summary>
        /// Public so callers can re-evaluate the cost color after energy changes.
        /// </summary>
        public void Refresh()
        {
            // Without settings, the label is blanked and the click handler does nothing.
            if (_coordinatesSettings == null)
            {
                _energyLabel.text = "";
                _energyLabel.color = _energyDefaultTextColor;
                return;
            }

            _energyLabel.text = _coordinatesSettings.ScanningCost.ToString();
            _energyLabel.color = _galaxyExplorationService.IsEnoughEnergyForScan(_coordinatesSettings) ?
                _energyDefaultTextColor : _notEnoughEnergyTextColor;
        }

        private void OnClick()
        {
            if (_coordinatesSettings == null)
                return;
            if (_galaxyExplorationService.IsEnoughEnergyForScan(_coordinatesSettings))
            {
                // The parent popup's canvas group is passed on to the scan popup.
                _popupManager.ShowScanCoordinatesPopup(_coordinatesData, _parentPopupCanvasGroup);
                return;
            }
            _popupManager.ShowRefillEnergyPopup();
        }
    }
}
