/*
 * Applies a config JSON to the running game in one pass. It deserializes ConfigData and copies its
 * values onto the Settings singleton. It then overwrites fields on the blueprint and module
 * objects held by BlueprintDatabase and ModuleDatabase, loads the campaign list from a bundled
 * TextAsset, optionally replaces the sales list, and finally sends ConfigApplied. Settings and
 * both databases are shared singletons, so every change is visible to all code that already holds
 * those objects. The databases must be initialized first, since the lookups go through their
 * dictionaries.
 */
using Campaign;
using Campaign.Settings;
using Data.Boosters;
using Data.FreeOffers;
using Data.Matchmaking;
using Data.Purchases;
using Data.ShipTrial;
using Data.SpecialOffer;
using DailyQuests;
using GalaxyExploration;
using Leagues;
using ShipBuilding.Modules;
using System.Collections.Generic;
using Tutorial.Situational;
using UnityEngine;

namespace Data
{
    public static class ConfigLoader 
    {
        /// <summary>
        /// Resource name, without extension, of the TextAsset that Resources.Load reads for the
        /// campaign list.
        /// </summary>
        public const string CampaignConfigName = "campaignConfig";

        //Even in fast time we cannot give campaign settings to class, 
        //because module cache must be initialized by this moment  
        public static void ApplyConfig(string configJson, string salesConfigJson = null)
        {
            // The main config is parsed first; if deserialization throws, nothing below runs and
            // no setting is changed.
            ConfigData configData = Serializer.CustomSerializer.Deserialize<ConfigData>(configJson);
            Settings settings = Settings.Instance;
            // Both databases are read through Instance, which CustomScriptableObject sets only in
            // Initialize; before that the value is null and the loops below fail.
            BlueprintDatabase blueprintDatabase = BlueprintDatabase.Instance;
            ModuleDatabase moduleDatabase = ModuleDatabase.Instance;

            settings.GraphicsSwitchSettings = configData.GraphicsSwitchSettings;

            settings.RateGamePlayerLevelStage1 = configData.rateGamePlayerLevelStage1;
            settings.RateGamePlayerLevelStage2 = configData.rateGamePlayerLevelStage2;
            settings.RateGamePerPlayerLevelAfterStage2 = configData.rateGamePerPlayerLevelAfterStage2;
            settings.RateGameConversionFilters = configData.rateGameConversionFilters;

            settings.RankedLevelLimits = configData.RankedLevelLimits;

			settings.SpecialOffers = configData.SpecialOffersSettings;

			settings.ShipTrials = configData.ShipTrials;

            settings.DailyQuests = configData.DailyQuests;

            settings.TimeScaleButtonMinLevel = configData.TimeScaleButtonMinLevel;
            settings.VisibleButtonNews = configData.VisibleButtonNews;
            settings.ButtonNewsConversionFilters = configData.ButtonNewsConversionFilters;

            settings.InterstitialsMinHeroLevel = configData.interstitialsMinHeroLevel; 
            settings.InterstitialsWinCount = configData.interstitialsWinCount;

            settings.RewardedVideoMinHeroLevel = configData.rewardedVideoMinHeroLevel;
            settings.RewardedVideoSettingsList = configData.RewardedVideoSettingsList;

            settings.OfferWallMinHeroLevel = configData.offerWallMinHeroLevel;
            settings.BlackMarketUnlockLevel = configData.BlackMarketUnlockLevel;

            settings.checkLine = configData.checkLine;
            settings.lossLine = configData.lossLine;
            settings.masterLine = configData.masterLine;
            settings.RatingLossMaxLevelDiff = configData.RatingLossMaxLevelDiff;
            settings.FfaAdvertisement = configData.FfaAdvertisement;

            settings.xpLimits = configData.levelLimits;

            settings.freeSlots = configData.freeSlots;
            settings.slotPrices = configData.slotPrices;
            // Settings gets the same dictionary objects ConfigData holds, not copies, so later
            // changes through either reference are seen by both.
            settings.iap_prices = configData.IapPrices;
            settings.iap_bonuses = configData.IapBonuses;

            //FFA

            settings.ffaPriceMultiplier = configData.ffaPriceMultiplier;
            settings.ffaFlagDmgBonus = configData.ffaFlagDmgBonus;
            settings.ffaFlagHPBonus = configData.ffaFlagHPBonus;
            settings.ffaLevelRequirement = configData.ffaLevelRequirement;

            settings.countToRecycle = configData.countToRecycle;
            settings.recycleRefundChance = configData.recycleRefundChance;

            settings.suddenStartTimer = configData.suddenStartTimer;
            settings.suddenDpsIncrease = configData.suddenDpsIncrease;

            settings.RepairForAdLevel = configData.RepairForAdLevel;
            settings.RepairForAdLimit = configData.RepairForAdLimit;
            settings.RepairForAdCooldown = configData.RepairForAdCooldown;

            settings.RerollForAdLimit = configData.RerollForAdLimit;
            settings.RerollForAdCooldown = configData.RerollForAdCooldown;

            settings.ClaimHardPerFriend = configData.ClaimHardPerFriend;
            settings.ClaimInterval = configData.ClaimInterval;
            settings.ClaimAvailableLevel = configData.ClaimAvailableLevel;

            settings.FreeBundleCooldown = configData.FreeBundleCooldown;
            settings.FreeBundleHardReward = configData.FreeBundleHardReward;
            settings.FreeBundleSoftReward = configData.FreeBundleSoftReward;

            settings.Purchases = configData.Purchases;
            settings.FreeOffers = configData.FreeOffers;

            settings.Placements = configData.Placements;

            settings.Warp = configData.Warp;
            settings.ShipsHardSell = configData.ShipsHardSellConversionFilters;

            settings.ShipBuildsMinLevel = configData.ShipBuildsMinLevel;
            settings.ShipBuildsTutorialLink = configData.ShipBuildsTutorialLink;

            settings.AffectedAreasTutorialLink = configData.AffectedAreasTutorialLink;

            settings.WinStreakCount = configData.WinStreakCount;

            settings.Boosters = configData.Boosters;

            settings.ShowRestorePurchasesButton = configData.ShowRestorePurchasesButton;

            settings.ClassBattles = configData.ClassBattles;

            settings.ExchangeSettings = configData.ExchangeSettings;

            settings.LeagueConfig = configData.LeagueConfig;

            settings.GalaxyExploration = configData.GalaxyExploration;
            settings.SpecialCategorySettings = configData.SpecialCategory;

            // Each blueprint entry is matched by its name field, not by the dictionary key.
            // Entries with no blueprint in the database are skipped, and a null blueprints
            // dictionary makes this loop throw.
            foreach (var gridData in configData.blueprints.Values)
            {
                Blueprint blueprint = blueprintDatabase.GetBlueprint(gridData.name);
                if (blueprint == null) continue;
                blueprint.repairCost = gridData.rc;
                blueprint.name = gridData.name;
                blueprint.cost = gridData.cst;
                blueprint.requiredLevel = gridData.lr;
                blueprint.repairTime = gridData.rt;
                blueprint.tier = gridData.t;
                blueprint.baseMovementSpeed = gridData.ms;
                blueprint.baseTurnSpeed = gridData.ts;
                blueprint.supportShipCount = gridData.ssc;
                blueprint.xpReward = gridData.xp;
                blueprint.softReward = gridData.rm;
                blueprint.hardCost = gridData.hc;
                blueprint.hardReward = gridData.hrm;
                blueprint.rerollCost = gridData.rrc;
                blueprint.sellChance = gridData.hrc;
                blueprint.rankedPoolChance = gridData.rpc;
                blueprint.durability = gridData.d;
                blueprint.ffaPriceExtra = gridData.ffae;
				blueprint.WinStreakReward = gridData.WinStreakReward;
                blueprint.SupportModPriceMultiplier = gridData.SupportModPriceMultiplier;
                // Plain integer casts: a number outside the ShipClass or ShipVisibility members
                // still converts, giving an enum value with no named member.
                blueprint.Class = (ShipClass)gridData.Class;
                blueprint.Mods = gridData.mData;
                blueprint.Visibility = (ShipVisibility)gridData.ShipVisibility;
                blueprint.SchemeCost = gridData.SchemeCost;
            }

            settings.RequiredPlayerLevelToUpgradeModules = configData.RequiredPlayerLevelToUpgradeModules;
            settings.RequiredPlayerLevelToShowModuleUpgrades = configData.RequiredPlayerLevelToShowModuleUpgrades;
            //module catalog must be configurated correctly 
            foreach (var modulePair in configData.modules)
            {
                ModuleSettings moduleSettings = modulePair.Value;
                // Lookup is by the dictionary key against prefab asset names; a missing prefab
                // logs a warning inside GetModulePrefab and the entry is skipped.
                Module module = moduleDatabase.GetModulePrefab(modulePair.Key);
                if (module == null) continue;
                // ModuleName comes from the config entry and may differ from the asset name used
                // as the key.
                module.ModuleName = moduleSettings.name;

                module.TechTreeIndex = moduleSettings.IndexInTechTree;
                module.RequiredPlayerLevel = moduleSettings.RequiredLevel;
                // Width and Height become the module's footprint, which
                // ModuleDatabase.GetModuleCategoryAndSize later returns.
                module.Size = new IntVector2(moduleSettings.Width, moduleSettings.Height);
                module.Cost = moduleSettings.SoftCost;
                module.HardCost = moduleSettings.HardCost;
                module.Visible = moduleSettings.Visible;
                module.Modification = moduleSettings.Modification;
                // ModDescription arrives as a JSON string nested inside the config, so it is
                // deserialized a second time into addon descriptions.
                module.ModDescription = Serializer.CustomSerializer.Deserialize<List<Module.ModuleAddonDescription>>(moduleSettings.ModDescription);
                module.LoadModuleSettings(modulePair.Value);
                // Assigned after LoadModuleSettings, so the list from the entry is the value left
                // on the module regardless of what that call set.
                module.UpgradeSettingsList = modulePair.Value.UpgradeSettingsList;
			}
            // Campaigns come from a bundled resource, not from configJson. Resources.Load returns
            // null when no TextAsset of that name exists, and reading .text then throws.
            List<CampaignSettings> campaigns = Serializer.CustomSerializer.Deserialize<List<CampaignSettings>>(UnityEngine.Resources.Load<TextAsset>(CampaignConfigName).text);
            settings.Campaigns = campaigns;

            // When no sales JSON is given, Settings.Sales keeps whatever it held before this call.
            if (salesConfigJson != null)
            {
                List<SaleSettings> sales = Serializer.CustomSerializer.Deserialize<List<SaleSettings>>(salesConfigJson);
                settings.Sales = sales;
            }

            settings.TutorialSettings = configData.TutorialSettings;
            // Sent last, so listeners see every setting, blueprint and module already updated.
            EventManager.Send(new ConfigApplied());
        }
    }
}
