/*
 * Shows one pending set of galactic coordinates with options to scan them, delete them or buy a
 * slot to keep them. SetGalacticCoordinatesData must be called after Awake to store the
 * coordinates, configure the child widgets and start the galaxy render. Awake subscribes to the
 * scan-result event and to player data changes, and OnDestroy removes both subscriptions and stops
 * the render. Escape does not close the popup; it closes after a confirmed delete, a finished scan
 * of these coordinates, or the buy-slot popup's callback.
 */
using DG.Tweening;
using Events.Purchase;
using GalaxyExploration;
using UI.GalacticExploration;
using UI.Icons;
using UI.ModuleParameterUpgrade;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Popup
{
    public class PendingCoordinatesPopup : Popup
    {
        [SerializeField] private GalaxyCoordinateIcon _galaxyCoordinateIcon;
        [SerializeField] private Button _buySlotButton;
        [SerializeField] private CostPanel _buySlotSoft;
        [SerializeField] private CostPanel _buySlotHard;
        [SerializeField] private ScanGalaxyButton _scanNowButton;
        [SerializeField] private Button _deleteCoordinatesButton;
        [SerializeField] private ScannerEnergyPanel _energyPanelPrefab;
        [SerializeField] private Transform _energyPanelParent;

        [Inject] private GalaxyExplorationService _galaxyExplorationService;
        [Inject] private PopupManager _popupManager;
        [Inject] private IInstantiator _instantiator;
        [Inject] private GalaxyRenderer _galaxyRenderer;
        [Inject] private readonly Settings _settings;
        [Inject] private readonly Data.PlayerData _playerData;

        public override bool CloseOnEscapePressed => false;

        private GalacticCoordinatesData _coordinatesData;
        private GalacticCoordinatesSettings _coordinatesSettings;
        private ScannerEnergyPanel _energyPanel;

        private void Awake()
        {
            _buySlotButton.onClick.AddListener(BuySlotAndKeep);
            _deleteCoordinatesButton.onClick.AddListener(DeleteCoordinates);
            // Instantiating through Zenject's IInstantiator lets the created energy panel receive
            // its own injected dependencies.
            _energyPanel = _instantiator.InstantiatePrefabForComponent<ScannerEnergyPanel>(_energyPanelPrefab, _energyPanelParent);
            EventManager.Attach<ScanCoordinatesResultTakenEvent>(OnScanComplete);
            _playerData.GalaxyExplorationDataChanged += OnGalaxyExplorationDataChanged;
        }

        private void OnDestroy()
        {
            _playerData.GalaxyExplorationDataChanged -= OnGalaxyExplorationDataChanged;
            EventManager.Detach<ScanCoordinatesResultTakenEvent>(OnScanComplete);
            _galaxyRenderer.StopRender(this);
        }

        public void SetGalacticCoordinatesData(GalacticCoordinatesData coordinatesData)
        {
            _coordinatesData = coordinatesData;
            // Settings are looked up by the data's SettingsId and shared by the energy panel, the
            // icon and the renderer.
            _coordinatesSettings = _settings.GalaxyExploration.GetCoordinatesSettings(coordinatesData.SettingsId);
            _energyPanel.SelectGalactic(_coordinatesSettings);
            _scanNowButton.SetCoordinatesData(coordinatesData);
            _galaxyCoordinateIcon.SetGalacticCoordinates(_coordinatesSettings);
            Refresh();
        }

        private void OnGalaxyExplorationDataChanged(GalaxyExplorationDataChangedEventArgs eventArgs)
        {
            // Coordinate changes can alter whether a slot is for sale and what it costs; energy
            // changes affect only the scan button.
            if (eventArgs.CoordinatesChanged) RefreshBuySlotButton();
            if (eventArgs.ScannerEnergyChanged) _scanNowButton.Refresh();
        }

        private void Refresh()
        {
            RefreshBuySlotButton();
            _galaxyRenderer.Render(this, _coordinatesSettings);
        }

        private void RefreshBuySlotButton()
        {
            // Visibility follows the service's purchase check, and costs are read only when the
            // button is shown.
            _buySlotButton.gameObject.SetActive(_galaxyExplorationService.CanSlotBePurchased());

            if (!_buySlotButton.gameObject.activeSelf)
            {
                return;
            }

            var slotCost = _galaxyExplorationService.CalculateSlotCost();
            _buySlotSoft.SetCost(new CostPanel.Configuration(slotCost.Soft));
            _buySlotHard.SetCost(new CostPanel.Configuration(slotCost.Hard));
        }

        /// <summary>
        /// Deleting needs confirmation; only the dialog's yes callback removes the coordinates.
        /// </summary>
        private void DeleteCoordinates()
        {
            _popupManager.ShowConfirmationDialog(
                "%DELETE_COORDINATES_CONFIRM%",
                YesDeleteCoordinates
            );
        }
        
        private void YesDeleteCoordinates()
        {
            _galaxyExplorationService.DeleteCoordinates(_coordinatesData.Id);
            Close();
        }

        private void OnScanComplete(ScanCoordinatesResultTakenEvent obj)
        {
            // Results for other coordinates are ignored.
            if (obj.CoordinatesId == _coordinatesData.Id)
            {
                Close();
            }
        }

        private void BuySlotAndKeep()
        {
            // The buy-slot popup's callback argument is discarded; calling it just closes this
            // popup.
            _popupManager.ShowBuySlotAndKeepCoordinatesPopup(_coordinatesData, _ => Close());
        }
    }
}
