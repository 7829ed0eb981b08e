/*
 * Confirms an energy refill paid in hard currency. It shows the restore price, and on Yes it
 * either restores energy or shows the not-enough-hard popup.
 */
using Data;
using GalaxyExploration;
using UI.ModuleParameterUpgrade;
using UnityEngine;
using Zenject;

namespace UI.Popup
{
    public class RefillEnergyPopup : YesNoPopup
    {
        [SerializeField] private CostPanel _refillEnergyHard;

        [Inject] private GalaxyExplorationService _galaxyExplorationService;
        [Inject] private PlayerData _playerData;
        [Inject] private PopupManager _popupManager;
        
        private void Start()
        {
            var restorePrice = _galaxyExplorationService.GetEnergyRestorePrice();
            _refillEnergyHard.SetCost(new CostPanel.Configuration(restorePrice));
        }

        protected override void OnYesButtonClick()
        {
            // The price is fetched again, not reused from Start, so it is the price at click time.
            // A balance equal to the price is enough: a price of 50 with a balance of 50 goes
            // ahead.
            if (_galaxyExplorationService.GetEnergyRestorePrice() > _playerData.HardCurrency)
            {
                _popupManager.ShowNotEnoughHard();
                return;
            }

            _galaxyExplorationService.RestoreEnergy();
        }
    }
}
