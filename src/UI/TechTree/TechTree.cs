/*
 * Builds a three-column tech tree of weapon, defense and utility modules, one row per player level
 * that has modules. Empty cells pad the gaps, and the view scrolls to the first row needing
 * attention. A dirty flag limits rebuilds. A rebuild runs on enable only after a player-level
 * change or a TechsUnlocksChangedEvent has cleared the flag. Unlock requests arrive through the
 * event manager and are paid for in soft currency, or with fake statistics during the first-time
 * flow. After the server confirms, the matching button is refreshed and animated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Purchases;
using DG.Tweening;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.TechTree {
    [RequireComponent(typeof(ScrollRect))]
    public class TechTree : MonoBehaviour {
        [SerializeField] private Transform _weaponsContainer = null;
        [SerializeField] private Transform _defenseContainer = null;
        [SerializeField] private Transform _utilityContainer = null;
        [SerializeField] private TechTreeButton _techTemplate = null;
        [SerializeField] private EmptyTechTreeButton _emptyTemplate = null;

        private readonly List<TechTreeButton> _techTreeButtons = new List<TechTreeButton>();
        private readonly List<EmptyTechTreeButton> _emptyButtons = new List<EmptyTechTreeButton>();

        private ScrollRect _scrollRect;
        private bool _techGenerated;

        [InjectOptional]
        private readonly ShipyardUI _shipyardUi;

        [Inject]
        private readonly PlayerData _playerData = null;

        [Inject]
        private readonly PopupManager _popupManager = null;

        [Inject]
        private readonly IInstantiator _instantiator = null;

        [Inject]
        private readonly ServerManager _serverManager = null;

        [Inject]
        private readonly FirstTimeFlow _firstTimeFlow = null;

        [Inject]
        private readonly ModuleDatabase _moduleDatabase = null;

        [Inject]
        private readonly ExchangeService _exchangeService = null;

        private void Awake() {
            _scrollRect = GetComponent<ScrollRect>();
            // The unlock-request handler stays attached from Awake to OnDestroy, so purchases are
            // handled even while the tree is disabled. The unlock-changed handler only lives
            // between OnEnable and OnDisable.
            EventManager.Attach<TechUnlockRequest>(OnTechUnlockRequested);
            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
        }

        private void OnEnable() {
            if (_shipyardUi != null) {
                _shipyardUi.HideTechNotification();
            }

            EventManager.Attach<TechsUnlocksChangedEvent>(OnTechsLoaded);
            GenerateTechs();
        }

        private void OnDisable() {
            EventManager.Detach<TechsUnlocksChangedEvent>(OnTechsLoaded);
        }

        private void OnDestroy() {
            EventManager.Detach<TechUnlockRequest>(OnTechUnlockRequested);
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
        }

        /// <summary>
        /// Marks the tree stale either way. If the component is inactive, the rebuild waits until
        /// the next OnEnable.
        /// </summary>
        private void OnPlayerLevelChanged() {
            _techGenerated = false;
            if (isActiveAndEnabled) {
                GenerateTechs();
            }
        }

        private void OnTechUnlockRequested(TechUnlockRequest e) {
            Unlock(e.Module);
        }

        private void OnTechsLoaded(TechsUnlocksChangedEvent e) {
            _techGenerated = false;
            GenerateTechs();
        }

        /// <summary>
        /// Skips work when the current layout is still valid. Callers that need a rebuild clear
        /// _techGenerated first.
        /// </summary>
        private void GenerateTechs() {
            if (_techGenerated) {
                return;
            }

            _techGenerated = true;
            // Containers stay hidden while old cells are destroyed and new ones are added, and are
            // shown again just before the scroll tween.
            SetLayoutState(false);

            foreach (var button in _techTreeButtons) {
                Destroy(button.gameObject);
            }

            foreach (var button in _emptyButtons) {
                Destroy(button.gameObject);
            }

            // Destroy only takes effect later in the frame, but the lists are cleared now, so they
            // track only the new buttons.
            _techTreeButtons.Clear();
            _emptyButtons.Clear();

            var modules = _moduleDatabase.GetModulesOfCategory(ModuleCategories.All);
            modules = modules.Where(m => m.Visible == ModuleVisibility.TechTree).ToList();

            var unlocks = _playerData.GetTechUnlocks();

            // A padding row of unlabelled empty cells is added at the top, and another at the
            // bottom after the loop.
            CreateEmptyButton(_weaponsContainer, -1);
            CreateEmptyButton(_defenseContainer, -1);
            CreateEmptyButton(_utilityContainer, -1);

            var levelsCount = 1;
            var firstRequiredLevel = -1;
            var firstRequiredPlayerLevel = -1;
            // Levels -1 and 0 are only listed once the first-time flow is complete. During the
            // flow, rows start at level 1.
            var startLevel = _firstTimeFlow.IsCompleted() ? -1 : 1;

            // Levels with no tech-tree modules are skipped, so levelsCount ends as one plus the
            // number of populated levels. For example, 10 populated levels give 11.
            for (int i = startLevel; i <= 50; i++) {
                var modulesOfLevel = modules.Where(e => e.RequiredPlayerLevel == i).ToList();

                if (modulesOfLevel.Count <= 0) continue;
                    
                levelsCount++;
                var weaponFound = false;
                var defenseFound = false;
                var utilityFound = false;

                for (int j = 0; j < modulesOfLevel.Count; j++) {
                    var data = modulesOfLevel[j];

                    // Records two scroll targets at the first level they occur. The first is a
                    // reachable module that is not yet unlocked. The second is a module above the
                    // player's level. Each is stored as level minus 2.
                    if (data.RequiredPlayerLevel <= _playerData.PlayerLevel) {
                        if (firstRequiredLevel == -1 && !unlocks.Contains(data.name)) {
                            firstRequiredLevel = i - 2;
                        }
                    }
                    else if (firstRequiredPlayerLevel == -1) {
                        firstRequiredPlayerLevel = i - 2;
                    }

                    // Categories are tested in order weapon, tank, then corps, so a module
                    // matching several goes to the first column. A module matching none gets no
                    // button.
                    if ((data.Category & ModuleCategories.All_Weapon) > 0) {
                        weaponFound = true;
                        CreateTechButton(_weaponsContainer, data, i);
                    }
                    else if ((data.Category & ModuleCategories.All_Tank) > 0) {
                        defenseFound = true;
                        CreateTechButton(_defenseContainer, data, i);
                    }
                    else if ((data.Category & ModuleCategories.All_Corps) > 0) {
                        utilityFound = true;
                        // Utility buttons use the overload that hides the level label, and utility
                        // gaps get -1 for the same reason.
                        CreateTechButton(_utilityContainer, data);
                    }
                }

                if (!weaponFound) {
                    CreateEmptyButton(_weaponsContainer, i);
                }

                if (!defenseFound) {
                    CreateEmptyButton(_defenseContainer, i);
                }

                if (!utilityFound) {
                    CreateEmptyButton(_utilityContainer, -1);
                }
            }

            CreateEmptyButton(_weaponsContainer, -1);
            CreateEmptyButton(_defenseContainer, -1);
            CreateEmptyButton(_utilityContainer, -1);

            // A pending unlock takes priority over the next level-locked module. If neither
            // exists, the value stays -1.
            var firstLevelToUnlock = firstRequiredLevel >= 0 ? firstRequiredLevel : firstRequiredPlayerLevel;

            // For example, a target of 4 with levelsCount 11 gives 1 - 4/11 ≈ 0.64. A target of -1
            // gives more than 1, which is clamped to 1, the top of the ScrollRect.
            var normalized = 1f - firstLevelToUnlock / (float) levelsCount;
            normalized = Mathf.Clamp01(normalized);

            SetLayoutState(true);

            _scrollRect.DOVerticalNormalizedPos(normalized, 0.1f).Play();
        }

        private void SetLayoutState(bool isActive) {
            _weaponsContainer.gameObject.SetActive(isActive);
            _defenseContainer.gameObject.SetActive(isActive);
            _utilityContainer.gameObject.SetActive(isActive);
        }

        private TechTreeButton CreateTechButton(Transform container, ShipBuilding.Modules.Module m, int level) {
            // Created through the injector so the button's own injected fields are filled. Empty
            // cells below use plain Instantiate.
            var button = _instantiator.InstantiatePrefabForComponent<TechTreeButton>(_techTemplate);

            button.Module = m;

            // worldPositionStays false keeps the prefab's local layout under the container.
            button.transform.SetParent(container, false);
            button.gameObject.SetActive(true);

            button.SetLevel(level);
            _techTreeButtons.Add(button);

            return button;
        }

        private void CreateTechButton(Transform container, ShipBuilding.Modules.Module m) {
            var button = CreateTechButton(container, m, 0);
            button.HideLevel();
        }

        private void CreateEmptyButton(Transform container, int level) {
            var emptyButton = Instantiate(_emptyTemplate, container, false);
            emptyButton.gameObject.SetActive(true);

            emptyButton.SetLevel(level);
            _emptyButtons.Add(emptyButton);
        }

        private void Unlock(Module module) {
            if (module == null) {
                return;
            }

            var moduleName = module.ModuleKey;

            // During fake statistics no currency or server is involved. The local fake balance and
            // tech list change, and the TechsUnlocksChangedEvent triggers a rebuild if the tree is
            // enabled.
            if (_firstTimeFlow.fakeStatistics) {
                _firstTimeFlow.fakeSoft -= module.Cost;
                _firstTimeFlow.fakeTechs.Add(moduleName);

                _firstTimeFlow.data.OnTechUnlock.Invoke();

                EventManager.Send(new TechsUnlocksChangedEvent(_firstTimeFlow.fakeTechs));
            }
            else {
                // The server unlock runs only from the purchase callback. The button update waits
                // for the server's completion callback.
                _exchangeService.TryBuyForSoft(module.Cost, price => { DoTechUnlock(); });
            }

            void DoTechUnlock() {
                _serverManager.UnlockTech(moduleName, false, false, () => { OnTechUnlock(moduleName); });
            }
        }

        private void OnTechUnlock(string moduleName) {
            // The lookup is by module key among the current buttons. If none matches, nothing is
            // animated.
            var techButton = _techTreeButtons.FirstOrDefault(x => x.Module.ModuleKey == moduleName);

            if (techButton != null) {
                techButton.Refresh();
                techButton.AnimateUnlock();
            }
        }
    }
}
