/*
 * Shows the player's stored galactic coordinates as selectable panels, followed by empty slot
 * placeholders and, when allowed, a slot purchase button. Selecting a panel drives the galaxy
 * renderer, the scanner energy panel, the info panel, the selection prompt and the scan button
 * together. The whole list is rebuilt when the player's coordinates change, and the previous
 * selection is restored by its stored id when that entry still exists. The popup closes when a
 * scene change finishes, and on destroy it drops its event handlers and stops rendering for this
 * owner.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using GalaxyExploration;
using JetBrains.Annotations;
using UI.GalacticExploration;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class GalaxyCoordinatesPopup : Popup
    {
        [SerializeField]
        private RectTransform _coordinatesContentPanel;

        [SerializeField]
        private GameObject _coordinatesPanelPrefab;

        [SerializeField]
        private GameObject _emptySlotPrefab;

        [SerializeField]
        private GalaxyCoordinatesSlotPurchaseButton _slotPurchaseButtonPrefab;

        [SerializeField]
        private Text _storageSizeLabel;

        [SerializeField]
        private Color _colorOfOverflowingStorage;

        [SerializeField]
        private ScanGalaxyButton _scanButton;

        [SerializeField]
        private GameObject _coordinatesSelectionPromptPanel;

        [SerializeField]
        private GameObject _coordinatesInfoPanel;

        [SerializeField]
        private ScannerEnergyPanel _energyPanelPrefab;

        [SerializeField]
        private Transform _energyPanelPosition;

        private const string CoordinatesStorageLocalizationKey = "%COORDINATES_STORAGE%";

        [Inject]
        private readonly GalaxyExplorationService _galaxyExplorationService;
        
        [Inject]
        private readonly GalaxyRenderer _galaxyRenderer;

        [Inject] 
        private readonly IInstantiator _instantiator;

        [Inject] 
        private readonly PopupManager _popupManager;

        [Inject] 
        private readonly Localizer _localizer;
     
        [Inject] 
        private readonly PlayerData _player;

        [Inject] 
        private readonly Settings _settings;

        private GalaxyCoordinatesPanel _selectedCoordinatesPanel;

        /// <summary>
        /// Holds every coordinates panel built by the last rebuild, so their Clicked handlers can
        /// be removed before the next one.
        /// </summary>
        private readonly List<GalaxyCoordinatesPanel> _coordinatesPanels = new List<GalaxyCoordinatesPanel>();

        /// <summary>
        /// The selected entry's id outlives the panel objects, which are destroyed on each rebuild,
        /// and is used to find the matching new panel.
        /// </summary>
        private long? _selectedId;

        private ScannerEnergyPanel _energyPanel;
        
        [UsedImplicitly]
        public void OnCoordinatesInfoPanelClick()
        {
            _popupManager.ShowGalaxyInfoPopup(_selectedCoordinatesPanel.CoordinatesSettings);
        }

        private void Awake()
        {
            // The energy panel is created once here and reused across rebuilds; only its selected
            // galaxy changes.
            _energyPanel = _instantiator.Instantiate(_energyPanelPrefab, _energyPanelPosition);
            EventManager.Attach<EndSceneChangingEvent>(OnSceneChanged);
        }
        

        private void Start()
        {
            // The list is built before the data change handler is attached, so the first build
            // always comes from here.
            UpdateGraphics();
            _player.GalaxyExplorationDataChanged += GalaxyExplorationDataChanged;
            BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_ScanLootboxOpen);
        }

        private void OnDestroy()
        {
            _player.GalaxyExplorationDataChanged -= GalaxyExplorationDataChanged;
            RemoveCoordinatesPanelEventListeners();
            _galaxyRenderer.StopRender(this);
            EventManager.Detach<EndSceneChangingEvent>(OnSceneChanged);
        }

        private void OnSceneChanged(EndSceneChangingEvent args)
        {
            Close();
        }

        private void GalaxyExplorationDataChanged(GalaxyExplorationDataChangedEventArgs eventArgs)
        {
            // A coordinates change rebuilds everything and returns, so a scanner energy flag in
            // the same event is covered by the UpdateScanButton call inside UpdateGraphics.
            if (eventArgs.CoordinatesChanged)
            {
                UpdateGraphics();
                // The rebuild cleared the selected panel, so the energy panel is reset before any
                // selection is restored.
                _energyPanel.SelectGalactic(null);
                SelectFirstCoordinates();
                return;
            }

            if (eventArgs.ScannerEnergyChanged)
            {
                UpdateScanButton();
            }
        }

        private void SelectFirstCoordinates()
        {
            // Nothing is selected after a rebuild unless a stored id exists and a panel with that
            // id was rebuilt; an id that is gone is forgotten.
            if (_selectedId != null)
            {
                var selectedCoordinatesPanel =
                    _coordinatesPanels.FirstOrDefault(p => p.CoordinatesData.Id == _selectedId);

                if (selectedCoordinatesPanel == null)
                {
                    _selectedId = null;
                    return;
                }
                SelectPanel(selectedCoordinatesPanel);
            }
        }

        private void OnGalaxyPanelClicked(GalaxyCoordinatesPanel panel)
        {
            // Clicking the panel that is already selected opens its info popup instead of
            // selecting it again.
            if ((_selectedCoordinatesPanel != null) && (panel == _selectedCoordinatesPanel))
            {
                _popupManager.ShowGalaxyInfoPopup(_selectedCoordinatesPanel.CoordinatesSettings);
                return;
            }

            SelectPanel(panel);
        }

        private void UpdateGraphics()
        {
            // The selection is cleared before the panels are destroyed, so the refreshes below
            // hide the info panel and scan button and show the prompt.
            _selectedCoordinatesPanel = null;

            // Handlers are removed before the list is cleared, because the removal walks that
            // list.
            RemoveCoordinatesPanelEventListeners();
            _coordinatesPanels.Clear();
            _coordinatesContentPanel.ClearChildren();

            var galaxyExplorationData = _player.GalaxyExplorationData;
            
            // Normal and excess coordinates go in one list, sorted by their settings' scanning
            // cost, highest first. An entry with no matching settings has a null cost and sorts
            // last; for costs 5, none and 10, the order is 10, 5, none.
            var allCoordinates = new List<GalacticCoordinatesData>(galaxyExplorationData.NormalCoordinates);
            allCoordinates.AddRange(galaxyExplorationData.ExcessCoordinates);
            allCoordinates = allCoordinates.OrderByDescending(x => _settings.GalaxyExploration.Coordinates
            .FirstOrDefault(y => y.Id == x.SettingsId)?.ScanningCost).ToList();

            UpdateCoordinatesInfoPanel();
            UpdateCoordinatesSelectionPromptPanel();
            // The count includes excess coordinates, so it can be larger than the total slot
            // count.
            UpdateStorageSizeLabel(allCoordinates.Count, _galaxyExplorationService.TotalSlotsCount);
            FillCoordinatesContentPanel(allCoordinates);
            FillCoordinatesContentPanelWithEmptySlots(_galaxyExplorationService.AvailableSlotsCount);

            if (_galaxyExplorationService.CanSlotBePurchased())
            {
                FillCoordinatesContentPanelWithSlotPurchaseButton();
            }

            UpdateScanButton();
        }

        private void UpdateStorageSizeLabel(int currentSize, int totalSize)
        {
            var text = _localizer.Convert(CoordinatesStorageLocalizationKey).ToUpper();
            var result = currentSize.ToString();

            // Only the current count is colored when the storage overflows; for 7 coordinates and
            // 5 slots the label ends in 7/5, with the 7 in the overflow color.
            if (currentSize > totalSize)
            {
                result = StringUtil.GetColoredString(result, _colorOfOverflowingStorage);
            }

            _storageSizeLabel.text = $"{text} {result}/{totalSize}";
        }
    
        private void UpdateScanButton()
        {
            if (_selectedCoordinatesPanel == null)
            {
                _scanButton.gameObject.SetActive(false);
                return;
            }

            _scanButton.gameObject.SetActive(true);
            _scanButton.SetCoordinatesData(_selectedCoordinatesPanel.CoordinatesData);
        }

        private void UpdateCoordinatesSelectionPromptPanel()
        {
            _coordinatesSelectionPromptPanel.SetActive(_selectedCoordinatesPanel == null);
        }

        private void UpdateCoordinatesInfoPanel()
        {
            if (_selectedCoordinatesPanel != null)
            {
                // The renderer is called with this popup as its owner, matching the
                // StopRender(this) call in OnDestroy.
                _galaxyRenderer.Render(this, _selectedCoordinatesPanel.CoordinatesSettings);
            }

            _coordinatesInfoPanel.SetActive(_selectedCoordinatesPanel != null);
        }

        private void FillCoordinatesContentPanel(List<GalacticCoordinatesData> galaxyCoordinates)
        {
            var i = 0;
            foreach (var galaxyCoordinate in galaxyCoordinates)
            {
                i++;
                var panel = _instantiator.InstantiatePrefabForComponent<GalaxyCoordinatesPanel>(_coordinatesPanelPrefab,
                    _coordinatesContentPanel);
                // Panels get 1-based names in display order, so the first is
                // GalaxyCoordinatesPanel1.
                panel.gameObject.name = $"GalaxyCoordinatesPanel{i}";
                _coordinatesPanels.Add(panel);
                panel.SetCoordinatesData(galaxyCoordinate);
                panel.Clicked += OnGalaxyPanelClicked;
            }
        }

        private void FillCoordinatesContentPanelWithEmptySlots(int emptySlotsCount)
        {
            for (var i = 0; i < emptySlotsCount; i++)
            {
                _instantiator.InstantiatePrefab(_emptySlotPrefab, _coordinatesContentPanel);
            }
        }

        private void FillCoordinatesContentPanelWithSlotPurchaseButton()
        {
            _instantiator.InstantiatePrefab(_slotPurchaseButtonPrefab, _coordinatesContentPanel);
        }

        private void SelectPanel(GalaxyCoordinatesPanel panel)
        {
            // Selecting the current panel again does nothing, so the energy panel and renderer are
            // not refreshed twice.
            if (_selectedCoordinatesPanel == panel)
            {
                return;
            }

            if (_selectedCoordinatesPanel != null)
            {
                _selectedCoordinatesPanel.Unselect();
            }

            _selectedCoordinatesPanel = panel;
            // The id is stored so the selection can be restored after the next rebuild.
            _selectedId = panel.CoordinatesData.Id;

            _energyPanel.SelectGalactic(_selectedCoordinatesPanel.CoordinatesSettings);

            if (_selectedCoordinatesPanel != null)
            {
                _selectedCoordinatesPanel.Select();
            }

            // These three refreshes must follow the selection change, since each reads the
            // selected panel.
            UpdateCoordinatesInfoPanel();
            UpdateCoordinatesSelectionPromptPanel();
            UpdateScanButton();
        }

        private void RemoveCoordinatesPanelEventListeners()
        {
            foreach (var panel in _coordinatesPanels)
            {
                panel.Clicked -= OnGalaxyPanelClicked;
            }
        }
    }
}
