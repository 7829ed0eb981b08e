// Stand-in for the game server (not available here): tech unlocks, module and parameter upgrades, boosters.
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Boosters;
using Data.Modules;

namespace GameServer
{
    public partial class GameServer
    {
        private void AddModuleRoutes()
        {
            Route("UnlockTech", UnlockTech);
            Route("UpgradeModule", UpgradeModule);
            Route("UpgradeModuleParameter", UpgradeParameter);
            Route("GetModuleData", c => Json(c.Player.Modules));
            Route("GetTechData", c => Json(new { tech = c.Player.Tech }));
            Route("GetBoosterData", c => Json(c.Player.Boosters));
        }

        private string UnlockTech(Call c)
        {
            var p = c.Player;
            var id = c.Str("tech");
            var module = Rules.Module(id);
            if (p.Tech.Contains(id))
            {
                throw Reject(id + " is already unlocked");
            }
            if (c.Flag("onlyHard"))
            {
                Rules.Pay(p, 0, module.HardCost);
            }
            else
            {
                if (p.Level < module.RequiredLevel)
                {
                    throw Reject(id + " needs level " + module.RequiredLevel);
                }
                Rules.PaySoft(p, module.SoftCost);
            }
            p.Tech.Add(id);
            return Json(new { s = p.Soft, h = p.Hard, t = id });
        }

        private static int LevelsCount(UpgradeSettings upgrade, int moduleLevel) =>
            SettingsForModuleLevel.GetClosestSettings(upgrade.SettingsForModuleLevels, moduleLevel)?.LevelsCount ?? 0;

        private static int ParameterLevel(ModuleData data, ModuleParameterType type) =>
            data.Parameters.FirstOrDefault(x => x.ParameterTypeId == type)?.Level ?? 0;

        private static bool Upgradable(ModuleParameterSettings settings) => settings?.Upgrade != null && !settings.Upgrade.IsDefault;

        private void CheckUpgradeLevel(PlayerState p)
        {
            if (p.Level < Rules.C.RequiredPlayerLevelToUpgradeModules)
            {
                throw Reject("module upgrades need level " + Rules.C.RequiredPlayerLevelToUpgradeModules);
            }
        }

        private string UpgradeModule(Call c)
        {
            var p = c.Player;
            CheckUpgradeLevel(p);
            var id = c.Str("moduleId");
            var module = Rules.Module(id);
            var data = Rules.ModuleData(p, id);
            if (module.UpgradeSettingsList.Count == 0 || data.Level > module.UpgradeSettingsList.Max(x => x.ModuleLevel))
            {
                throw Reject(id + " is fully upgraded");
            }
            // Every parameter open at this level must be upgraded first (ModuleService.IsModuleUpgradeAvailable).
            foreach (var pair in module.Parameters.Where(x => Upgradable(x.Value) && x.Value.Upgrade.RequiredModuleLevel <= data.Level))
            {
                if (ParameterLevel(data, (ModuleParameterType)pair.Key) < Math.Max(1, LevelsCount(pair.Value.Upgrade, data.Level)))
                {
                    throw Reject("parameter " + (ModuleParameterType)pair.Key + " is not upgraded");
                }
            }
            var price = new ShipBuilding.Modules.Module { UpgradeSettingsList = module.UpgradeSettingsList }.GetUpgradeSettings(data.Level);
            if (p.Hard < price.UpgradeHardCost || p.GoldChips < price.UpgradeGoldChipsCost)
            {
                throw Reject("not enough currency");
            }
            Rules.PaySoft(p, price.UpgradeSoftCost);
            Rules.Pay(p, 0, price.UpgradeHardCost, 0, price.UpgradeGoldChipsCost);
            data.Level++;
            // Parameter levels count within a module level (ModuleParameter.GetLevelWithModule).
            data.Parameters.Clear();
            return Json(new { s = p.Soft, h = p.Hard, c = p.Chips, g = p.GoldChips, md = p.Modules });
        }

        // A value changed by the selected boosters the way BoosterService computes it.
        private static int Boosted(float value, IEnumerable<BoosterSettings> boosters, BoosterType type)
        {
            Func<float, int> round = type == BoosterType.ModuleUpgradeProbability ? v => (int)Math.Ceiling(v) : v => (int)Math.Floor(v);
            var selected = boosters.Where(b => b.Type == type).ToList();
            if (selected.Count == 0)
            {
                return (int)Math.Round(value, MidpointRounding.AwayFromZero);
            }
            var power = selected.Sum(b => round((b.IsMultiplierEnabled ? b.Multiplier - 1 : 0f) * value + (b.IsIncrementEnabled ? b.Increment : 0f)));
            var result = (int)Math.Round(value + power, MidpointRounding.AwayFromZero);
            return type == BoosterType.ModuleUpgradeProbability ? Math.Min(result, 100) : Math.Max(result, 1);
        }

        private string UpgradeParameter(Call c)
        {
            var p = c.Player;
            CheckUpgradeLevel(p);
            var id = c.Str("moduleId");
            var module = Rules.Module(id);
            var type = (ModuleParameterType)c.Int("parameterId");
            if (!module.Parameters.TryGetValue((int)type, out var settings) || !Upgradable(settings))
            {
                throw Reject(id + " has no upgrade for " + type);
            }
            var upgrade = settings.Upgrade;
            var data = Rules.ModuleData(p, id);
            var level = ParameterLevel(data, type);
            if (upgrade.RequiredModuleLevel > data.Level || level >= LevelsCount(upgrade, data.Level))
            {
                throw Reject(type + " cannot be upgraded now");
            }
            var required = upgrade.RequiredParameterType;
            if (required != ModuleParameterType.None && module.Parameters.TryGetValue((int)required, out var requiredSettings) && Upgradable(requiredSettings)
                && ParameterLevel(data, required) < LevelsCount(requiredSettings.Upgrade, data.Level))
            {
                throw Reject(type + " needs " + required + " first");
            }

            var ids = Serializer.CustomSerializer.Deserialize<List<string>>(c["boosters"] ?? "[]") ?? new List<string>();
            var boosters = new List<BoosterSettings>();
            foreach (var boosterId in ids)
            {
                var owned = p.Boosters.Boosters.FirstOrDefault(b => b.Id == boosterId);
                var boosterSettings = Rules.C.Boosters?.GetBoosterSettings(boosterId);
                if (owned == null || owned.Count <= 0 || boosterSettings == null)
                {
                    throw Reject("booster " + boosterId + " is not owned");
                }
                boosters.Add(boosterSettings);
            }

            var (soft, chips, hard, chance) = StepPrice(upgrade, level, data.Level, boosters);
            if (p.Hard < hard || p.Chips < chips)
            {
                throw Reject("not enough currency");
            }
            Rules.PaySoft(p, soft);
            Rules.Pay(p, 0, hard, chips);
            foreach (var boosterId in ids)
            {
                Rules.AddBooster(p, boosterId, -1);
            }
            var upgraded = _random.Next(100) < chance;
            if (upgraded)
            {
                SetParameterLevel(data, type, level + 1);
            }
            return Json(new { s = p.Soft, h = p.Hard, c = p.Chips, g = p.GoldChips, md = p.Modules, bd = p.Boosters, u = upgraded });
        }

        // A parameter's next step (its level within the module's level) as the client prices it
        // (ModuleParameter.LevelWithModule): the curves' points start at the first step, 0.
        private static (int soft, int chips, int hard, int chance) StepPrice(UpgradeSettings upgrade, int level, int moduleLevel, List<BoosterSettings> boosters)
        {
            var withModule = level + upgrade.GetLevelsCountSumBeforeLevel(moduleLevel);
            var soft = Boosted(upgrade.SoftCost?.Calculate(withModule) ?? 0, boosters, BoosterType.ModuleParameterUpgradeSoftPrice);
            var chips = Boosted(upgrade.ChipsCost?.Calculate(withModule) ?? 0, boosters, BoosterType.ModuleParameterUpgradeChipsPrice);
            var hard = (int)Math.Round(upgrade.HardCost?.Calculate(withModule) ?? 0, MidpointRounding.AwayFromZero);
            var chance = upgrade.Probability == null || upgrade.Probability.IsDefault
                ? 100
                : Boosted(upgrade.Probability.Calculate(withModule), boosters, BoosterType.ModuleUpgradeProbability);
            return (soft, chips, hard, chance);
        }

        // The resources that a module parameter's next step costs, which a tutorial pack pays.
        private (int soft, int chips, int hard) NextStepResources(PlayerState p, string id, ModuleParameterType type)
        {
            if (!Rules.Module(id).Parameters.TryGetValue((int)type, out var settings) || !Upgradable(settings))
            {
                return (0, 0, 0);
            }
            var data = Rules.ModuleData(p, id);
            var (soft, chips, hard, _) = StepPrice(settings.Upgrade, ParameterLevel(data, type), data.Level, new List<BoosterSettings>());
            return (soft, chips, hard);
        }

        private static void SetParameterLevel(ModuleData data, ModuleParameterType type, int level)
        {
            var parameter = data.Parameters.FirstOrDefault(x => x.ParameterTypeId == type);
            if (parameter == null)
            {
                parameter = new ParameterData { ParameterTypeId = type };
                data.Parameters.Add(parameter);
            }
            parameter.Level = level;
        }

        private void MaxParameters(PlayerState p, string id)
        {
            var module = Rules.Module(id);
            var data = Rules.ModuleData(p, id);
            foreach (var pair in module.Parameters.Where(x => Upgradable(x.Value)))
            {
                SetParameterLevel(data, (ModuleParameterType)pair.Key, LevelsCount(pair.Value.Upgrade, data.Level));
            }
        }
    }
}
