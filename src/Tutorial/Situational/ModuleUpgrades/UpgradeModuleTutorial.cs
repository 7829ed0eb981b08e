/*
 * Situational tutorial started when a module upgrade button is shown for a module that can be
 * upgraded. It compares that module's next upgrade cost with the cost for the reference module
 * named in UpgradeParametersTutorial. When the shown module is not at least as cheap, it flags a
 * configured step so the tutorial is interrupted at that step.
 */
using System.Linq;
using Data;
using Data.Modules;
using ShipBuilding.Modules;
using UnityEngine;
using Zenject;

namespace Tutorial.Situational.ModuleUpgrades
{
    public class UpgradeModuleTutorial : AbstractTutorial
    {
        /// <summary>
        /// This step is flagged for interruption when the shown module costs more than the tutorial
        /// module in any currency.
        /// </summary>
        [SerializeField]
        private AbstractTutorialStep _enableInterruptIfModuleIsCheaperThanTutorialModule = default;

        [Inject]
        private readonly ModuleService _moduleService = default;
        [Inject]
        private readonly ModuleDatabase _moduleDatabase = default;
        [Inject]
        private readonly PlayerData _playerData = default;

        protected override bool TutorialCanBeStarted => _moduleService.CanUpgradeModules;
        
        /// <summary>
        /// Prefab of the tutorial module, loaded in Subscribe. The cost comparison relies on it
        /// being loaded.
        /// </summary>
        private Module _tutorialModule;

        protected override void Subscribe()
        {
            EventManager.Attach<Events.ModuleUpgradeButtonShown>(ModuleUpgradeButtonShown);
            _tutorialModule = _moduleDatabase.GetModulePrefab(UpgradeParametersTutorial.TutorialModule);
        }

        protected override void Unsubscribe()
        {
            EventManager.Detach<Events.ModuleUpgradeButtonShown>(ModuleUpgradeButtonShown);
        }

        #region Handlers
        /// <summary>
        /// При получении события о показе кнопки улучшения модуля: если улучшение модуля доступно, запустить туториал.
        /// </summary>
        private void ModuleUpgradeButtonShown(Events.ModuleUpgradeButtonShown args)
        {
            // Buttons for modules that cannot be upgraded are ignored.
            if (!_moduleService.IsModuleUpgradeAvailable(args.Module))
            {
                return;
            }

            // The flag is set before the start attempt, and a start is still attempted whichever
            // way the comparison goes.
            if (!ModuleIsCheaperThanTutorialModule(args.Module))
            {
                _enableInterruptIfModuleIsCheaperThanTutorialModule.TutorialShouldBeInterrupted = true;
            }
            
            TryToStartTutorial();
        }
        #endregion
        
        #region Inner Processing
        private bool ModuleIsCheaperThanTutorialModule(Module module)
        {
            // The player may not own the module. In that case the level falls back to
            // ModuleSettings.MinModuleLevel.
            var tutorialModuleData = _playerData.ModulesData.Modules.FirstOrDefault(x => x.ModuleId == UpgradeParametersTutorial.TutorialModule);
            var tutorialModuleNextUpgradeSettings = _tutorialModule.GetUpgradeSettings(tutorialModuleData?.Level ?? ModuleSettings.MinModuleLevel);
            
            var playerModuleData = _playerData.ModulesData.Modules.FirstOrDefault(x => x.ModuleId == module.ModuleKey);
            var playerModuleNextUpgradeSettings = module.GetUpgradeSettings(playerModuleData?.Level ?? ModuleSettings.MinModuleLevel);

            // Each of the three costs of the tutorial module must be at least the other module's
            // cost. For example, tutorial soft 100 against module soft 80 passes, while module
            // soft 120 fails. If any currency fails, the result is false.
            return tutorialModuleNextUpgradeSettings.UpgradeSoftCost >= playerModuleNextUpgradeSettings.UpgradeSoftCost 
                   && tutorialModuleNextUpgradeSettings.UpgradeHardCost >= playerModuleNextUpgradeSettings.UpgradeHardCost
                   && tutorialModuleNextUpgradeSettings.UpgradeGoldChipsCost >= playerModuleNextUpgradeSettings.UpgradeGoldChipsCost;
        }
        #endregion
    }
}
