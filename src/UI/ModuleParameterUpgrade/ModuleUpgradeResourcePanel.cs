/*
 * Shows the player's chip and gold-chip balances and picks which of the two applies to the bound
 * module. Balances are set in Awake, instantly or animated depending on _animateValuesOnStart, and
 * afterwards follow PlayerData change events with animation. SetModule, and
 * ModuleService.ModuleChanged for the bound module, run RefreshPanels. That hides everything when
 * there is no module or the module is fully upgraded; otherwise it shows the gold-chip panel when
 * an upgrade is available and the chip panel when not.
 */
using Data;
using Data.Modules;
using DG.Tweening;
using ShipBuilding.Modules;
using UI.Labels;
using UnityEngine;
using Zenject;

namespace UI.ModuleParameterUpgrade
{
    public class ModuleUpgradeResourcePanel : MonoBehaviour
    {
        /// <summary>
        /// When true, the first balances shown in Awake animate; when false they appear at once.
        /// </summary>
        [SerializeField]
        private bool _animateValuesOnStart = true;
        
        [SerializeField]
        private GameObject _chipPanel;
    
        [SerializeField]
        private ResourceLabel _chipLabel;
    
        [SerializeField]
        private GameObject _goldChipPanel;
        
        [SerializeField]
        private ResourceLabel _goldChipLabel;
    
        [Inject]
        private readonly PlayerData _playerData;
        
        [Inject]
        private readonly ModuleService _moduleService;
        
        private Module _module;
        
        public void SetModule(Module module)
        {
            // Rebinding the same module returns early, without refreshing the panels.
            if (_module == module)
            {
                return;
            }

            _module = module;
            RefreshPanels();
        }

        private void Awake()
        {
            // The instant flag is the inverse of the animate-on-start setting.
            SetChips(_playerData.Chips, !_animateValuesOnStart);
            SetGoldChips(_playerData.GoldChips, !_animateValuesOnStart);
            _playerData.ChipsChanged += OnChipsChanged;
            _playerData.GoldChipsChanged += OnGoldChipsChanged;
            _moduleService.ModuleChanged += OnModuleChanged;
        }

        private void OnDestroy()
        {
            _playerData.ChipsChanged -= OnChipsChanged;
            _playerData.GoldChipsChanged -= OnGoldChipsChanged;
            _moduleService.ModuleChanged -= OnModuleChanged;
        }

        private void OnModuleChanged(Module module)
        {
            // Until SetModule binds a module, module changes are ignored.
            if (_module == null)
            {
                return;
            }
            
            if (_module != module)
            {
                return;
            }
            
            RefreshPanels();
        }

        private void OnChipsChanged(int value)
        {
            // Balance changes after Awake always animate to the new value.
            SetChips(value, false);
        }
        
        private void OnGoldChipsChanged(int value)
        {
            SetGoldChips(value, false);
        }

        private void RefreshPanels()
        {
            if (_module == null)
            {
                // Deactivating this panel's own GameObject hides both resource panels at once.
                gameObject.SetActive(false);
                return;
            }
            
            var maxLevel = _moduleService.IsModuleFullyUpgraded(_module);
            gameObject.SetActive(!maxLevel);
            
            if (maxLevel)
            {
                return;
            }
            
            var isUpgradeAvailable = _moduleService.IsModuleUpgradeAvailable(_module);
            // Exactly one of the two panels is shown: gold chips when ModuleService reports an
            // upgrade available, plain chips otherwise.
            _chipPanel.gameObject.SetActive(!isUpgradeAvailable);
            _goldChipPanel.gameObject.SetActive(isUpgradeAvailable);
        }

        private void SetChips(int chips, bool instant)
        {
            _chipLabel.SetCurrency(chips, instant);
        }
        
        private void SetGoldChips(int goldChips, bool instant)
        {
            _goldChipLabel.SetCurrency(goldChips, instant);
        }
    }
}
