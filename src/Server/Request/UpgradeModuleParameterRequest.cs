/*
 * Upgrades one parameter of a module, optionally with boosters, then applies the reply to player
 * data, raises an upgrade event carrying the server's result and reports analytics. The
 * parameter's level is captured in the constructor, before any reply arrives, so analytics reports
 * the level the upgrade started from. The caller's completion callback runs before analytics, and
 * on error only the error callback runs. Booster analytics reports a fixed number of slots for
 * each booster category, taken from settings, and fills slots with no selected booster with
 * "NONE".
 */
using System.Collections.Generic;
using System.Linq;
using Data.Boosters;
using Data;
using Data.Modules;
using Data.Purchases;
using Events.Purchase;
using ShipBuilding.Modules;
using Tracking;
using Zenject;

namespace Server.Request
{
    public class UpgradeModuleParameterRequest : BaseRequest<Response.UpgradeModuleParameterResponse>
    {
        [Inject] private PlayerData _player;
        [Inject] private PlayerService _playerService;
        [Inject] private Settings _settings;

        private readonly Module _module;
        private readonly ModuleParameterType _parameterType;
        private readonly System.Action _onComplete;
        private readonly System.Action _onError;
        private readonly List<string> _boosters;
        private readonly int _paramLevel;

        public UpgradeModuleParameterRequest(Module module, ModuleParameterType parameterType,
            List<string> boosters = null, System.Action onComplete = null, System.Action onError = null)
        {
            _module = module;
            _parameterType = parameterType;
            _boosters = boosters;

            // Requires the module to have this parameter; read once here so analytics uses the
            // level from before the reply is applied.
            _paramLevel = _module.GetModuleParameter(_parameterType).Level;

            Parameters["moduleId"] = module.ModuleKey;
            // The parameter type is sent as its integer value.
            Parameters["parameterId"] = ((int) parameterType).ToString();
            if (boosters != null)
            {
                // Boosters go into a single serialized parameter; with null, no boosters entry is
                // sent.
                Parameters["boosters"] = Serialize(boosters);
            }

            _onComplete = onComplete;
            _onError = onError;
        }

        public override string UrlExtension => "UpgradeModuleParameter";

        protected override void OnComplete(Response.UpgradeModuleParameterResponse response)
        {
            // The returned price change is negated before analytics, where it is reported as the
            // cost.
            var priceChange = _playerService.ApplyCurrencyResponse(response);
            _player.ModulesData = response.ModulesData;
            _player.Boosters = response.BoostersData;
            EventManager.Send(new ModuleParameterUpgradeEvent(_module, _parameterType, response.ParameterUpgraded));
            _onComplete?.Invoke();
            // Runs for failed attempts too, which report Result "False".
            SendAnalytics(response.ParameterUpgraded, -priceChange);

        }
        public override void OnError(string error)
        {
            _onError?.Invoke();
        }

        private void SendAnalytics(bool result, Price price)
        {
            string paramName = _parameterType.ToString();
            TrackerManager
                .Create(TrackEventName.TE_TechParamUpgrade)
                .AddAttribute("Tech", _module.ModuleKey)
                .AddAttribute("TechLvl", _module.Level)
                .AddAttribute("TechParam", paramName)
                .AddAttribute("TechParamLvl", _paramLevel)
                .AddAttribute("CreditsCost", price.Soft)
                .AddAttribute("CelestiumCost", price.Hard)
                .AddAttribute("ChipCost", price.Chips)
                .AddAttribute("Result", result ? "True" : "False")
                .AddCurrentLevel()
                .Flush();
            
            // boosters
            if (_boosters != null && _boosters.Count > 0)
            {
                // Sent only when boosters were selected; it repeats the module identity and lists
                // the boosters by category.
                var eventBuilder = TrackerManager
                    .Create(TrackEventName.TE_TechParamUpgradeBooster)
                    .AddAttribute("Tech", _module.ModuleKey)
                    .AddAttribute("TechLvl", _module.Level)
                    .AddAttribute("TechParam", paramName)
                    .AddAttribute("TechParamLvl", _paramLevel);
                
                AddBoostersAttributes(_boosters, eventBuilder);
                eventBuilder.Flush();
            }

            AnalyticsManager.Instance.TrackCurrencyUse("TechParamUpgrade", price, paramName, price.Hard > 0);
        }

        private void AddBoostersAttributes(List<string> boosters, TrackerManager.EventBuilder eventBuilder)
        {
            // Each booster id is resolved to its settings so it can be grouped by type; within a
            // type, the order follows the request's list.
            var settings = boosters.Select(b => _settings.Boosters.GetBoosterSettings(b)).ToList();
            int probabilityLimit = _settings.Boosters.ProbabilitySelectedBoostersMaxCount;
            int creditsLimit = _settings.Boosters.CreditsSelectedBoostersMaxCount;
            int chipsLimit = _settings.Boosters.ChipsSelectedBoostersMaxCount;
            
            Add(probabilityLimit, "ChanceBooster", BoosterType.ModuleUpgradeProbability);
            Add(creditsLimit, "CreditsBooster", BoosterType.ModuleParameterUpgradeSoftPrice);
            Add(chipsLimit, "ChipBooster", BoosterType.ModuleParameterUpgradeChipsPrice);
            
            // Writes exactly limit attributes named param1 to paramN for one category; e.g. limit
            // 2 with one matching booster gives ChanceBooster1 as its id and ChanceBooster2 as
            // "NONE", and boosters past the limit are not reported.
            void Add(int limit, string param, BoosterType type)
            {
                var boostersInCategory = settings.FindAll(b => b.Type == type);
                for (int i = 0; i < limit; i++)
                {
                    string paramName = param + (i + 1);
                    string value = i < boostersInCategory.Count ? boostersInCategory[i].Id : "NONE";
                    eventBuilder.AddAttribute(paramName, value);
                }
            }
        }
    }
}
