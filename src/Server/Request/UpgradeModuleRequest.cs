/*
 * Upgrades a module by key, applies the returned currency and module data, raises an upgrade event
 * and reports the upgrade. The new level is looked up by key in the refreshed module data and
 * falls back to the minimum module level when the module is not listed. Analytics takes its costs
 * from the module's own upgrade settings, while currency-use tracking takes the change from the
 * response.
 */
using System.Linq;
using Data;
using Data.Purchases;
using static Data.ModuleSettings;
using Events.Purchase;
using UnityEngine;
using Zenject;

namespace Server.Request
{
    public class UpgradeModuleRequest : BaseRequest<Response.UpgradeModuleResponse>
    {
        [Inject] private PlayerService _playerService;
        [Inject] private PlayerData _playerData;
        
        private readonly ShipBuilding.Modules.Module _module;

        public UpgradeModuleRequest(ShipBuilding.Modules.Module module)
        {
            _module = module;
            this["moduleId"] = module.ModuleKey;
        }

        public override string UrlExtension => "UpgradeModule";

        public override bool NeedsLoadingPopup => true;

        protected override void OnComplete(Response.UpgradeModuleResponse response)
        {
            var priceChange = _playerService.ApplyCurrencyResponse(response);
            _playerData.ModulesData = response.ModulesData;
            int newModuleLvl = _playerData.ModulesData.Modules.FirstOrDefault(x => x.ModuleId == _module.ModuleKey)?.Level ?? MinModuleLevel;
            EventManager.Send(new ModuleUpgradeEvent(_module));
            // The currency change is negated before reporting, so analytics gets the opposite sign
            // of what ApplyCurrencyResponse returned.
            SendAnalytics(newModuleLvl, - priceChange);
        }

        private void SendAnalytics(int newModuleLvl, Price price)
        {
            // Costs come from the upgrade settings for whatever Level the module holds when
            // analytics runs, not from the response.
            ModuleUpgradeSettings nextUpgrade = _module.GetUpgradeSettings(_module.Level);
            
            string moduleKey = _module.ModuleKey;
            TrackerManager
                .Create(TrackEventName.TE_TechUpgrade)
                .AddAttribute("Tech", moduleKey)
                .AddAttribute("TechLvl", _module.Level)
                .AddAttribute("TechNewLvl", newModuleLvl)
                .AddAttribute("CreditsCost", nextUpgrade.UpgradeSoftCost)
                .AddAttribute("CelestiumCost", nextUpgrade.UpgradeHardCost)
                .AddAttribute("GoldChipCost", nextUpgrade.UpgradeGoldChipsCost)
                .AddCurrentLevel()
                .Flush();

            AnalyticsManager.Instance.TrackCurrencyUse("UpgradeModule", price, moduleKey, price.Hard > 0);
        }
    }
}
