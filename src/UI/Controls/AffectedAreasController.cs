/*
 * Shows and edits the weapon affected-areas view for the ship currently opened in the shipyard.
 * ShipForEditShown keeps the current ship. The show button calls ShowAffectedAreas, which rebuilds
 * the per-module toggles from the ship's guns, turns on every module and category, swaps to the
 * dedicated camera and hides the other ships. After that, category and module toggles add or
 * remove entries in _moduleIds and _moduleCategories, and each change re-applies them to the ship
 * and refreshes the camera. HideAffectedAreas, also reached through Escape, clears those lists and
 * restores the normal camera and ships, so a ship must have been received before the view is
 * shown.
 */
using System.Collections.Generic;
using Extensions;
using JetBrains.Annotations;
using ShipBuilding.Modules;
using UI.Icons;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Controls
{
    public class AffectedAreasController : MonoBehaviour, IEscapeHandler
    {
        /// <summary>
        /// PlayerPrefs key whose value is set to 1 after the first show, so the tutorial popup
        /// appears only once per device.
        /// </summary>
        private const string AffectedAreasTutorialKey = "AffectedAreasTutorial";

        [SerializeField] private Button _showButton = default;
        [SerializeField] private Toggle _ballisticFilter = default;
        [SerializeField] private Image _ballisticCheckmark = default;
        [SerializeField] private Toggle _laserFilter = default;
        [SerializeField] private Image _laserCheckmark = default;
        [SerializeField] private Toggle _missleFilter = default;
        [SerializeField] private Image _missileCheckmark = default;
        [SerializeField] private Transform _modulesRoot = default;
        [SerializeField] private SlidePanel _modulesFilter = default;
        [SerializeField] private ModuleIcon _modulePrefab = default;
        [SerializeField] private GameObject _affectedAreasGraphic = default;
        [SerializeField] private AffectedAreasCamera _affectedAreasCamera = default;
        [SerializeField] private GameObject _affectedAreasCameraRoot = default;
        [SerializeField] private Camera _originalCamera = default;
        [SerializeField] private Canvas _canvas = default;
        /// <summary>
        /// Alpha given to a category checkmark when that category is unticked or absent from the
        /// ship.
        /// </summary>
        [SerializeField] private float _disabledCategoryAlpha = .5f;

        [Inject] private DiContainer _instantiator = default;
        [Inject] private FirstTimeFlow _firstTimeFlow = default;
        [Inject] private ShipyardUI _shipyardUI = default;
        [Inject] private PopupManager _popupManager = default;

        /// <summary>
        /// One entry per distinct ModuleKey, mapping the first gun found with that key to the
        /// toggle on its icon; it drives toggle visibility and state in ChangeModuleCategories and
        /// SwitchVisible.
        /// </summary>
        private readonly Dictionary<Module, Toggle> _modulesAndToggles = new Dictionary<Module, Toggle>();
        /// <summary>
        /// Module keys currently shown on the ship; after FillModules it holds every distinct gun
        /// key.
        /// </summary>
        private readonly List<string> _moduleIds = new List<string>();
        private List<ModuleCategories> _moduleCategories = new List<ModuleCategories>();

        /// <summary>
        /// While true, the toggle handlers return at once, so assigning isOn from code does not
        /// feed back into the lists or the ship.
        /// </summary>
        private bool _blockToggles = default;
        private Ship _currentShip = default;
        private bool _affectedAreasShown = default;

        private void Awake()
        {
            _showButton.onClick.AddListener(ShowClick);

            _shipyardUI.ShipForEditShown += OnShipForEditShown;

            _firstTimeFlow.StateChanged += OnTutorialStateChanged;
            // Called once by hand so the button's visibility matches the flow state before any
            // change event arrives.
            OnTutorialStateChanged(_firstTimeFlow.GetCurrentState());

            _ballisticFilter.onValueChanged.AddListener(SetBallisticEnabled);
            _laserFilter.onValueChanged.AddListener(SetLaserEnabled);
            _missleFilter.onValueChanged.AddListener(SetMissileEnabled);
        }

        private void OnDestroy()
        {
            _showButton.onClick.RemoveListener(ShowClick);

            _shipyardUI.ShipForEditShown -= OnShipForEditShown;

            _firstTimeFlow.StateChanged -= OnTutorialStateChanged;

            _ballisticFilter.onValueChanged.RemoveListener(SetBallisticEnabled);
            _laserFilter.onValueChanged.RemoveListener(SetLaserEnabled);
            _missleFilter.onValueChanged.RemoveListener(SetMissileEnabled);
        }

        private void OnTutorialStateChanged(FlowState state)
        {
            // The state argument is ignored; only whether the first-time flow is completed decides
            // visibility.
            _showButton.gameObject.SetActive(_firstTimeFlow.IsCompleted());
        }

        private void ShowClick()
        {
            ShowAffectedAreas();
        }

        private void OnShipForEditShown(Ship ship)
        {
            // Clears the areas drawn on the previous ship before the reference moves to the new
            // one, so no stale overlay remains.
            if (_currentShip != null)
                _currentShip.DisableAffectedAreas();

            _currentShip = ship;
        }

        private void ShowAffectedAreas()
        {
            _affectedAreasShown = true;
            // Each show starts from every category and every distinct gun selected, whatever was
            // chosen last time.
            FillCategories();
            FillModules();
            ConfigureCamera();
            // LockRefresh is true only around this first application, while the filter-driven
            // calls later run with it false.
            _affectedAreasCamera.LockRefresh = true;
            EnableAffectedArea();
            _affectedAreasCamera.LockRefresh = false;
            _modulesFilter.Show();

            NonPersistentSingleton<ModuleUIHandler>.Instance.ResetLastModule();
            NonPersistentSingleton<ModuleUIHandler>.Instance.Lock();
            _currentShip.SetAffectedAreaGraphicOfCellsEnabled(true);
            _shipyardUI.SetShipsActive(false, _currentShip);
            // Runs after FillModules, because it reads _modulesAndToggles to set the toggles and
            // category filters.
            SwitchVisible(_affectedAreasShown);

            if (PlayerPrefs.GetInt(AffectedAreasTutorialKey, 0) == 0)
            {
                PlayerPrefs.SetInt(AffectedAreasTutorialKey, 1);
                _popupManager.ShowAffectedAreasTutorialPopup();
            }
        }

        [UsedImplicitly]
        public void HideAffectedAreas()
        {
            _affectedAreasShown = false;
            // Only the id and category lists are emptied; the icons and the dictionary stay until
            // the next FillModules rebuilds them.
            ClearIdsAndCategories();
            _currentShip.DisableAffectedAreas();
            _modulesFilter.Hide();
            NonPersistentSingleton<ModuleUIHandler>.Instance.Unlock();
            _currentShip.SetAffectedAreaGraphicOfCellsEnabled(false);
            _shipyardUI.SetShipsActive(true);
            // With false, SwitchVisible only swaps cameras and graphics; the toggles are left as
            // they are.
            SwitchVisible(_affectedAreasShown);
        }

        private void FillCategories()
        {
            // Assigned as a new list, so ClearIdsAndCategories emptying the old one never leaves
            // this empty on the next show.
            _moduleCategories = new List<ModuleCategories>
            {
                ModuleCategories.Ballistic, ModuleCategories.Missile, ModuleCategories.Energy
            };
        }

        private void FillModules()
        {
            var guns = _currentShip.GetGuns();

            _moduleIds.Clear();
            _modulesAndToggles.Clear();

            // Destroy takes effect at the end of the frame, so removing the old icons here does
            // not disturb this enumeration.
            foreach (Transform module in _modulesRoot)
            {
                Destroy(module.gameObject);
            }

            foreach (var gun in guns)
            {
                // Guns sharing a ModuleKey get a single icon; for example, four guns with two
                // distinct keys produce two toggles.
                if (!_moduleIds.Contains(gun.ModuleKey))
                {
                    var moduleIcon = _instantiator.InstantiatePrefabForComponent<ModuleIcon>(_modulePrefab);
                    moduleIcon.SetModule(gun);
                    moduleIcon.transform.SetParent(_modulesRoot, false);

                    var toggle = moduleIcon.GetComponent<Toggle>();
                    if (toggle != null)
                    {
                        // Each iteration declares its own gun, so each toggle's handler reports
                        // the module it was made for.
                        toggle.onValueChanged.AddListener(enable => { OnModuleEnabled(enable, gun); });
                    }

                    _moduleIds.Add(gun.ModuleKey);
                    _modulesAndToggles.Add(gun, toggle);
                }
            }
        }

        private void OnModuleEnabled(bool enable, Module module)
        {
            if (_blockToggles)
                return;

            // Only the id list changes; the category list is left alone, and EnableAffectedArea
            // applies both.
            ChangeModules(enable, module.ModuleKey);

            EnableAffectedArea();
        }

        private void ClearIdsAndCategories()
        {
            // _moduleCategories is reassigned in FillCategories, so clearing it here does not
            // affect the next show.
            _moduleIds.Clear();
            _moduleCategories.Clear();
        }

        private void SetBallisticEnabled(bool enable)
        {
            if (_blockToggles)
                return;

            // Dims the checkmark instead of hiding it, so an unticked category still shows that it
            // exists.
            _ballisticCheckmark.SetAlpha(enable ? 1 : _disabledCategoryAlpha);

            ChangeModuleCategories(enable, ModuleCategories.Ballistic);
            EnableAffectedArea();
        }

        private void SetLaserEnabled(bool enable)
        {
            if (_blockToggles)
                return;

            _laserCheckmark.SetAlpha(enable ? 1 : _disabledCategoryAlpha);

            // The laser filter maps to ModuleCategories.Energy.
            ChangeModuleCategories(enable, ModuleCategories.Energy);
            EnableAffectedArea();
        }

        private void SetMissileEnabled(bool enable)
        {
            if (_blockToggles)
                return;

            _missileCheckmark.SetAlpha(enable ? 1 : _disabledCategoryAlpha);

            ChangeModuleCategories(enable, ModuleCategories.Missile);
            EnableAffectedArea();
        }

        private void EnableAffectedArea()
        {
            // An empty list is passed to the ship as null rather than as an empty collection.
            _currentShip.EnableAffectedAreasOfWeapons(_moduleIds.Count > 0 ? _moduleIds : null,
                _moduleCategories.Count > 0 ? _moduleCategories : null);

            _affectedAreasCamera.Refresh();
        }

        private void ChangeModules(bool enable, string moduleId)
        {
            // Adding a key already present or removing one that is absent does nothing, so
            // repeated toggle events cannot duplicate entries.
            if (enable)
            {
                if (!_moduleIds.Contains(moduleId))
                {
                    _moduleIds.Add(moduleId);
                }
            }
            else
            {
                if (_moduleIds.Contains(moduleId))
                {
                    _moduleIds.Remove(moduleId);
                }
            }
        }

        private void ChangeModuleCategories(bool enable, ModuleCategories moduleCategory)
        {
            // Set only when membership really changes, so a repeated event leaves the module icons
            // and the filter panel alone.
            var changed = false;
            if (enable)
            {
                if (!_moduleCategories.Contains(moduleCategory))
                {
                    _moduleCategories.Add(moduleCategory);
                    changed = true;
                }
            }
            else
            {
                if (_moduleCategories.Contains(moduleCategory))
                {
                    _moduleCategories.Remove(moduleCategory);
                    changed = true;
                }
            }

            if (!changed)
                return;

            var hasEnabled = false;
            // Shows or hides every module toggle of this category, then checks whether any toggle
            // is still active; the check reads activeSelf after any change made on the same pass.
            foreach (var module in _modulesAndToggles.Keys)
            {
                if (module.Category == moduleCategory)
                {
                    _modulesAndToggles[module].gameObject.SetActive(enable);
                }

                if (_modulesAndToggles[module].gameObject.activeSelf)
                {
                    hasEnabled = true;
                }
            }

            // Example: a ship with only ballistic guns loses its last visible toggle when
            // Ballistic is unticked, so the module panel is hidden and locked.
            if (hasEnabled)
            {
                _modulesFilter.Show();
                _modulesFilter.Unlock();
            }
            else
            {
                _modulesFilter.Hide();
                _modulesFilter.Lock();
            }
        }

        private void ConfigureCamera()
        {
            _affectedAreasCamera.SetShip(_currentShip);
            // Only the position is copied, so the affected-areas camera starts where the shipyard
            // camera stands.
            _affectedAreasCameraRoot.transform.position = _originalCamera.transform.position;
        }

        /// <summary>
        /// Необходимо для корректной работы AffectedAreasCamera при активном AffectedAreasController
        /// </summary>
        private void SwitchVisible(bool visible)
        {
            // Swaps the shipyard camera for the affected-areas camera and points the canvas at
            // whichever is active, so UI events and rendering go through the visible camera.
            _affectedAreasGraphic.SetActive(visible);
            _affectedAreasCameraRoot.SetActive(visible);
            _originalCamera.gameObject.SetActive(!visible);
            _canvas.worldCamera = visible ? _affectedAreasCamera.GetCamera() : _originalCamera;
            if (visible)
            {
                // Every isOn assignment below fires the toggle listeners, and this flag makes them
                // return without changing the lists or the ship.
                _blockToggles = true;
                var ballistic = false;
                var energy = false;
                var missile = false;

                // Finds which categories occur among the ship's gun icons and ticks each module
                // toggle whose key is selected.
                foreach (var module in _modulesAndToggles.Keys)
                {
                    switch (module.Category)
                    {
                        case ModuleCategories.Ballistic:
                            ballistic = true;
                            break;
                        case ModuleCategories.Energy:
                            energy = true;
                            break;
                        case ModuleCategories.Missile:
                            missile = true;
                            break;
                    }

                    _modulesAndToggles[module].isOn = _moduleIds.Contains(module.ModuleKey);
                }

                // When the ship has no guns in any of the three categories, the module filter is
                // hidden entirely.
                _modulesFilter.gameObject.SetActive(ballistic || energy || missile);
                // A category filter is ticked only if the ship has that category and the category
                // is selected.
                _ballisticFilter.isOn = ballistic && _moduleCategories.Contains(ModuleCategories.Ballistic);
                _laserFilter.isOn = energy && _moduleCategories.Contains(ModuleCategories.Energy);
                _missleFilter.isOn = missile && _moduleCategories.Contains(ModuleCategories.Missile);

                // A category the ship lacks cannot be clicked and is drawn dimmed.
                _ballisticFilter.interactable = ballistic;
                _ballisticCheckmark.SetAlpha(ballistic ? 1 : _disabledCategoryAlpha);
                _laserFilter.interactable = energy;
                _laserCheckmark.SetAlpha(energy ? 1 : _disabledCategoryAlpha);
                _missleFilter.interactable = missile;
                _missileCheckmark.SetAlpha(missile ? 1 : _disabledCategoryAlpha);

                _blockToggles = false;
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to MonoBehaviour.isActiveAndEnabled.
        /// </summary>
        bool IEscapeHandler.isActiveAndEnabled => isActiveAndEnabled;

        /// <summary>
        /// Returns true only when it closed an open view, which marks the Escape press as used by
        /// this handler.
        /// </summary>
        public bool OnEscapePressed()
        {
            if (_affectedAreasShown)
            {
                HideAffectedAreas();
                return true;
            }

            return false;
        }
    }
}
