/*
 * First module-upgrade tutorial. It tries to start whenever the player level changes, the player
 * menu tab changes or a scene change ends. It can start only on the Tech tab with the doors open,
 * when upgrading is allowed and the tutorial module has no upgrade available.
 */
using Data;
using UI;
using UI.ModuleParameterUpgrade;
using UI.Popup;
using Zenject;

namespace Tutorial.Situational.ModuleUpgrades
{
    /// <summary>
    /// Туториал первого обучения: улучшения параметров модуля.
    /// </summary>
    public class UpgradeParametersTutorial : AbstractTutorial
    {
        /// <summary>
        /// Module id also used by UpgradeModuleTutorial as the reference for cost comparison.
        /// </summary>
        public const string TutorialModule = "Ballistic1x2";

        [Inject]
        private readonly ModuleService _moduleService = default;
        [Inject]
        private readonly ModuleDatabase _moduleDatabase = default;
        [Inject]
        private readonly PlayerMenu _playerMenu = default;
        
        /// <summary>
        /// All four conditions must hold when one of the three triggers fires, otherwise the
        /// attempt is skipped.
        /// </summary>
        protected override bool TutorialCanBeStarted => _playerMenu.CurrentTab == PlayerMenuTabType.Tech 
                                                        && BehaviourSingleton<Doors>.Instance.IsOpen 
                                                        && _moduleService.CanUpgradeModules
                                                        && !_moduleService.IsModuleUpgradeAvailable(TutorialModule);

        protected override void Subscribe()
        {
            // Each handler below calls TryToStartTutorial, so any of these changes re-checks
            // TutorialCanBeStarted.
            Player.PlayerLevelChanged += OnPlayerLevelChanged;
            _playerMenu.TabChanged += OnPlayerMenuTabChanged;
            EventManager.Attach<EndSceneChangingEvent>(OnSceneChanged);
        }

        protected override void Unsubscribe()
        {
            Player.PlayerLevelChanged -= OnPlayerLevelChanged;
            _playerMenu.TabChanged -= OnPlayerMenuTabChanged;
            EventManager.Detach<EndSceneChangingEvent>(OnSceneChanged);
        }

        /// <summary>
        /// При смене уровня игрока: попробовать запустить туториал.
        /// При смене вкладки меню игрока: попробовать запустить туториал.
        /// При завершении смены сцены: попробовать запустить туториал.
        /// </summary>
        #region Event handlers
        private void OnPlayerLevelChanged()
        {
            TryToStartTutorial();
        }
        
        private void OnPlayerMenuTabChanged(PlayerMenuTabType tabType)
        {
            TryToStartTutorial();
        }
        
        private void OnSceneChanged(EndSceneChangingEvent args)
        {
            TryToStartTutorial();
        }
        #endregion
    }
}
