// Stand-in for the game server (not available here): purchases, chests, free and special offers, exchange, daily quests, ads, tutorials.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Data;
using Data.FreeOffers;
using Data.ShipTrial;
using Data.SpecialOffer;
using GameResources;
using Server;

namespace GameServer
{
    public partial class GameServer
    {
        private void AddEconomyRoutes()
        {
            Route("PurchaseVerificator", VerifyPurchase);
            Route("OpenPurchasedChest", OpenChest);
            Route("TakeFreeBundle", TakeFreeBundle);
            Route("CheckFreeOffers", c =>
            {
                CheckFreeOffers(c.Player, c.Now, c.Player.LastLoginTime);
                return Json(new { success = true, freeOffersData = Json(c.Player.FreeOffers) });
            });
            Route("TakeFreeOffer", TakeFreeOffer);
            Route("UpdateSpecialOffers", c =>
            {
                UpdateOffers(c.Player, c.Now, c["deeplinkId"]);
                return Json(new { success = true, specialOfferDataResponses = Json(OfferResponses(c.Player, c.Now)) });
            });
            Route("OpenSpecialOfferChest", OpenSpecialOfferChest);
            Route("CheatResetSpecialOffers", c =>
            {
                c.Player.Offers.Clear();
                return "ok";
            });
            Route("GetExchangeData", c => Json(Exchange(c.Player, c.Now)));
            Route("BuyExchangePack", BuyExchangePack);
            Route("GetDailyQuestData", c => Json(Daily(c.Player, c.Now)));
            Route("GetDailyQuestReward", DailyReward);
            Route("GrantAdReward", GrantAdReward);
            Route("CompleteTutorial", c =>
            {
                var id = c.Str("tutorialId");
                if (!c.Player.Tutorials.CompletedTutorials.Contains(id))
                {
                    c.Player.Tutorials.CompletedTutorials.Add(id);
                }
                return Json(c.Player.Tutorials);
            });
            Route("GetTutorialData", c => Json(c.Player.Tutorials));
            Route("GrantTutorialResources", GrantTutorialResources);
        }

        // Applies granted resources (loot tables, offers) to the player.
        private void Grant(PlayerState p, IEnumerable<GameResource> resources, long now)
        {
            foreach (var r in resources)
            {
                switch (r.GameResourceType)
                {
                    case GameResourceType.Credit: p.Soft += r.Count; break;
                    case GameResourceType.Celestium: p.Hard += r.Count; break;
                    case GameResourceType.Chip: p.Chips += r.Count; break;
                    case GameResourceType.GoldChip: p.GoldChips += r.Count; break;
                    case GameResourceType.Experience: Rules.AddExp(p, r.Count); break;
                    case GameResourceType.Booster: Rules.AddBooster(p, r.ItemId, Math.Max(1, r.Count)); break;
                    case GameResourceType.ShipScheme: Rules.AddSchemes(p, r.ItemId, r.Count); break;
                    case GameResourceType.GalacticCoordinates:
                        for (int i = 0; i < Math.Max(1, r.Count); i++)
                        {
                            AddCoordinates(p, r.ItemId);
                        }
                        break;
                }
            }
        }

        // The loot keys GameResourceFetcher.FetchLootTableResult reads, as new totals.
        private Dictionary<string, object> LootAnswer(PlayerState p, long now, List<GameResource> delta) => new Dictionary<string, object>
        {
            ["softCurrency"] = p.Soft,
            ["hardCurrency"] = p.Hard,
            ["chips"] = p.Chips,
            ["goldChips"] = p.GoldChips,
            ["exp"] = p.Exp,
            ["level"] = p.Level,
            ["boostersData"] = Json(p.Boosters),
            ["galaxyExploration"] = Json(Galaxy(p, now)),
            ["shipSchemes"] = Json(p.Schemes),
            ["delta"] = delta
        };

        private ChestSettings ChestFor(string bundleId) =>
            Rules.C.Purchases.FirstOrDefault(x => x.BundleId == bundleId)?.ChestSettings
            ?? Rules.C.FreeOffers?.FreeOffers.FirstOrDefault(x => x.Id == bundleId)?.Chest;

        private static void AddChest(List<ChestData> chests, string bundleId, ChestSettings settings, long now)
        {
            if (settings == null || settings.Duration <= 0)
            {
                return;
            }
            chests.RemoveAll(x => x.BundleId == bundleId);
            chests.Add(new ChestData { BundleId = bundleId, TimeOfStart = now });
        }

        // Stand-in setting: how many of the next verifications answer "not verified", as the server does when it
        // and the client disagree. Only a test sets it.
        public static int RejectedVerifications { get; set; }

        private string VerifyPurchase(Call c)
        {
            var p = c.Player;
            var bundle = c["bundle"];
            var receipt = c["purchaseID"];
            if (!UnityEngine.Purchasing.StandInStore.IsPaidReceipt(receipt) || RejectedVerifications > 0)
            {
                RejectedVerifications = Math.Max(0, RejectedVerifications - 1);
                return Json(new { success = false, bundle });
            }
            var answer = new Dictionary<string, object> { ["success"] = true, ["bundle"] = bundle };
            var firstVerify = p.Receipts.Add(receipt);
            var shipsIds = new List<string>();
            var config = Rules.C;
            var special = config.SpecialOffersSettings?.GetSpecialOffer(bundle);
            var trial = config.ShipTrials?.FirstOrDefault(t => t.Id == bundle);
            var slot = c.Int("currentShownSlot", -1);
            if (firstVerify && !(config.NonConsumableIaps.Contains(bundle) && p.BoughtBundles.Contains(bundle)))
            {
                var first = p.BoughtBundles.Add(bundle);
                // One source per bundle: a special offer's reward, else a trial ship, else the purchase settings.
                var purchase = special == null && trial == null ? config.Purchases.FirstOrDefault(x => x.BundleId == bundle) : null;
                if (purchase != null)
                {
                    p.Soft += purchase.Soft + (first ? purchase.CreditsOnFirst : 0);
                    p.Hard += purchase.Hard;
                    Rules.AddTech(p, purchase.Modules);
                    if (!string.IsNullOrEmpty(purchase.ShipId) && PlaceOrRefer(p, slot, purchase.ShipId, bundle))
                    {
                        shipsIds.Add(purchase.ShipId);
                    }
                    AddChest(p.Purchases.Chests, bundle, purchase.ChestSettings, c.Now);
                }
                if (special != null)
                {
                    var reward = special.Reward;
                    p.Soft += reward.SoftCurrency;
                    p.Hard += reward.HardCurrency;
                    Rules.AddTech(p, reward.ModuleIds);
                    foreach (var ship in reward.ShipIds.Where(ship => PlaceOrRefer(p, shipsIds.Count == 0 ? slot : -1, ship, bundle)))
                    {
                        shipsIds.Add(ship);
                    }
                    p.Referred.ModifyShipIds.AddRange(reward.ModifyShipIds.Except(p.Referred.ModifyShipIds));
                    var offer = p.Offers.FirstOrDefault(o => special.BundleIds.Contains(o.BundleId));
                    if (offer == null)
                    {
                        p.Offers.Add(offer = new OfferState { BundleId = bundle, Start = c.Now });
                    }
                    offer.State = StarterPackState.Obtained;
                    offer.Obtained = c.Now;
                }
                if (trial != null && BuyTrialShip(p, trial.Id, trial.ShipId, slot))
                {
                    shipsIds.Add(trial.ShipId);
                }
                p.PurchaseCount++;
                p.MoneySpent += config.IapPrices.TryGetValue(bundle ?? "", out var price) ? price : 0;
            }
            answer["firstVerify"] = firstVerify;
            answer["newSoftValue"] = p.Soft;
            answer["newHardValue"] = p.Hard;
            answer["techList"] = Json(p.Tech);
            answer["purchasesData"] = Json(p.Purchases);
            answer["freeOffersData"] = Json(p.FreeOffers);
            answer["referredShips"] = Json(p.Referred);
            answer["shipsIds"] = Json(shipsIds);
            answer["chestsAmount"] = p.Purchases.Chests.Count(x => x.BundleId == bundle);
            answer["moneySpent"] = p.MoneySpent;
            answer["specialOfferDataResponses"] = Json(OfferResponses(p, c.Now));
            if (trial != null)
            {
                answer["shipTrialData"] = Json(Trials(p, c.Now));
            }
            return Json(answer);
        }

        // A bought ship the player's level does not allow yet (the bundle's shipRequiredLevel), or one
        // with no open slot, waits among the referred ships (TakeReferredShip); false then.
        private bool PlaceOrRefer(PlayerState p, int slot, string ship, string bundle)
        {
            var required = Rules.C.Purchases.FirstOrDefault(x => x.BundleId == bundle)?.ShipRequiredLevel ?? 0;
            if (p.Level < required || ((slot < 0 || slot >= p.Slots.Count) && p.Slots.All(s => s.Data != null)))
            {
                p.Referred.Ships.Add(new Data.ReferredItems.ReferredShip { Id = ship, BundleId = bundle });
                return false;
            }
            Rules.PlaceShip(p, slot, ship);
            return true;
        }

        private bool BuyTrialShip(PlayerState p, string trialId, string ship, int slot)
        {
            var t = p.Trials.FirstOrDefault(x => x.Id == trialId);
            var s = p.Slots.FirstOrDefault(x => x.TrialId == trialId);
            if (s != null)
            {
                s.TrialId = null;
                s.BeforeTrial = null;
                s.Data.IsTrial = false;
                s.Durability = Rules.NeedBp(ship).d;
                s.RepairEnd = 0;
            }
            if (t != null)
            {
                t.State = ShipTrialState.NotAvailable;
            }
            return s != null || PlaceOrRefer(p, slot, ship, trialId);
        }

        private string OpenChest(Call c)
        {
            var p = c.Player;
            var bundle = c["bundleId"];
            var chest = p.Purchases.Chests.Concat(p.FreeOffers.Chests).FirstOrDefault(x => x.BundleId == bundle);
            var settings = chest == null ? null : ChestFor(bundle);
            var success = settings != null && chest.TimeOfStart + settings.Duration > c.Now && chest.LastOpenedTime + settings.Restoration <= c.Now;
            if (success)
            {
                p.Soft += settings.SoftCurrency;
                p.Hard += settings.HardCurrency;
                chest.LastOpenedTime = c.Now;
                chest.FreeRepairsCountLeft = settings.FreeRepairsCount;
                chest.FreeOpponentsAvoidLeft = settings.FreeOpponentsAvoidCount;
            }
            return Json(new { success, newHard = p.Hard, newSoft = p.Soft, purchasesData = Json(p.Purchases), freeOffersData = Json(p.FreeOffers) });
        }

        private string TakeFreeBundle(Call c)
        {
            var p = c.Player;
            var success = c.Now >= p.TimeOfLastGainedFreeBundle + Rules.C.FreeBundleCooldown;
            if (success)
            {
                p.Soft += Rules.C.FreeBundleSoftReward;
                p.Hard += Rules.C.FreeBundleHardReward;
                p.TimeOfLastGainedFreeBundle = c.Now;
            }
            return Json(new { success, newHard = p.Hard, newSoft = p.Soft, timeOfLastGainedFreeBundle = p.TimeOfLastGainedFreeBundle });
        }

        // Free offers open by level, premium status and absence (FreeOfferSettings).
        private void CheckFreeOffers(PlayerState p, long now, long lastLogin)
        {
            foreach (var offer in Rules.Config?.FreeOffers?.FreeOffers ?? new List<FreeOfferSettings>())
            {
                if (p.FreeOffers.FreeOffers.Any(x => x.Id == offer.Id)
                    || p.Level < offer.PlayerMinLevel || (offer.PlayerMaxLevel > 0 && p.Level > offer.PlayerMaxLevel)
                    || (offer.Premium && p.PurchaseCount == 0)
                    || (offer.LastLoginDelay > 0 && now - lastLogin < offer.LastLoginDelay))
                {
                    continue;
                }
                p.FreeOffers.FreeOffers.Add(new FreeOfferData(offer.Id));
            }
        }

        private string TakeFreeOffer(Call c)
        {
            var p = c.Player;
            var id = c["id"];
            var data = p.FreeOffers.FreeOffers.FirstOrDefault(x => x.Id == id && !x.Taken);
            var settings = Rules.C.FreeOffers?.GetStarterPack(id);
            if (data == null || settings == null)
            {
                return Json(new { success = false });
            }
            data.Taken = true;
            Rules.AddTech(p, settings.ModuleIds);
            if (!string.IsNullOrEmpty(settings.ShipId))
            {
                Rules.PlaceShip(p, c.Int("slot", -1), settings.ShipId);
            }
            AddChest(p.FreeOffers.Chests, id, settings.Chest, c.Now);
            return Json(new { success = true, purchasesData = Json(p.Purchases), freeOffersData = Json(p.FreeOffers), techList = Json(p.Tech) });
        }

        // Special offers open when their conditions hold, run for their available time, then keep their chest.
        private void UpdateOffers(PlayerState p, long now, string deeplink)
        {
            foreach (var offer in Rules.Config?.SpecialOffersSettings?.Offers ?? new List<SpecialOfferSettings>())
            {
                var bundle = offer.BundleIds.FirstOrDefault();
                if (bundle == null)
                {
                    continue;
                }
                var state = p.Offers.FirstOrDefault(o => offer.BundleIds.Contains(o.BundleId));
                var cond = offer.Conditions;
                var age = now - p.CreationTime;
                if (state == null
                    && p.Level >= cond.PlayerMinLevel && (cond.PlayerMaxLevel <= 0 || p.Level <= cond.PlayerMaxLevel)
                    && age >= cond.MinDurationInGame && (cond.MaxDurationInGame <= 0 || age <= cond.MaxDurationInGame)
                    && p.MoneySpent >= cond.MinSpentMoney && (cond.MaxSpentMoney <= 0 || p.MoneySpent <= cond.MaxSpentMoney)
                    && (string.IsNullOrEmpty(cond.DeeplinkId) || cond.DeeplinkId == deeplink)
                    && !cond.ExceptBundles.Any(p.BoughtBundles.Contains))
                {
                    p.Offers.Add(state = new OfferState { BundleId = bundle, State = StarterPackState.Available, Start = now });
                }
                if (state == null)
                {
                    continue;
                }
                // Falls due by the client's clock, which runs up to a second ahead and asks at the end by that clock.
                if (state.State == StarterPackState.Available && cond.AvailableTime > 0 && now + 1 >= state.Start + cond.AvailableTime)
                {
                    state.State = StarterPackState.Unavailable;
                }
                if (state.State == StarterPackState.Obtained && offer.ChestExists && now >= state.Obtained + offer.Chest.Duration)
                {
                    state.State = StarterPackState.ChestExpired;
                }
            }
        }

        private List<SpecialOfferDataResponse> OfferResponses(PlayerState p, long now)
        {
            var offers = Rules.Config?.SpecialOffersSettings;
            return p.Offers.Select(o =>
            {
                var settings = offers?.GetSpecialOffer(o.BundleId);
                var chest = settings?.Chest;
                return new SpecialOfferDataResponse
                {
                    BundleId = o.BundleId,
                    State = o.State,
                    TimeOfStart = o.Start,
                    TimeLeft = Math.Max(0, o.Start + (settings?.Conditions.AvailableTime ?? 0) - now),
                    ChestOpened = o.ChestOpened,
                    ChestTimeLeft = chest == null || o.Obtained == 0 ? 0 : Math.Max(0, o.Obtained + chest.Duration - now),
                    ChestRestorationTimeLeft = chest == null || o.LastOpened == 0 ? 0 : Math.Max(0, o.LastOpened + chest.Restoration - now)
                };
            }).ToList();
        }

        private string OpenSpecialOfferChest(Call c)
        {
            var p = c.Player;
            var bundle = c["bundleId"];
            var offer = p.Offers.FirstOrDefault(o => o.BundleId == bundle);
            var chest = offer == null ? null : Rules.C.SpecialOffersSettings?.GetSpecialOffer(bundle)?.Chest;
            var success = chest != null && offer.State == StarterPackState.Obtained && c.Now < offer.Obtained + chest.Duration
                          && (offer.LastOpened == 0 || c.Now >= offer.LastOpened + chest.Restoration);
            if (success)
            {
                p.Soft += chest.SoftCurrency;
                p.Hard += chest.HardCurrency;
                offer.LastOpened = c.Now;
                offer.ChestOpened = true;
            }
            return Json(new { success, newHard = p.Hard, newSoft = p.Soft, specialOfferDataResponses = Json(OfferResponses(p, c.Now)) });
        }

        private object Exchange(PlayerState p, long now) => new
        {
            r = p.ExchangeReset,
            p = p.ExchangeBought.Select(kv => new { id = kv.Key, c = kv.Value }).ToList()
        };

        private string BuyExchangePack(Call c)
        {
            var p = c.Player;
            var id = c.Str("id");
            var pack = Rules.C.ExchangeSettings?.Packs.FirstOrDefault(x => x.Id == id) ?? throw Reject("unknown pack " + id);
            p.ExchangeBought.TryGetValue(id, out var bought);
            if (pack.IsPackDisabled || (!pack.IsPackLimitless && bought >= pack.Limit) || p.Level < Rules.C.ExchangeSettings.MinLevel)
            {
                throw Reject("pack " + id + " is not available");
            }
            Rules.Pay(p, 0, pack.Price);
            p.Soft += pack.Value;
            p.ExchangeBought[id] = bought + 1;
            return Json(new { d = Exchange(p, c.Now), s = p.Soft, h = p.Hard });
        }

        private object Daily(PlayerState p, long now)
        {
            var reset = p.DailyWasReset;
            p.DailyWasReset = false;
            return new { r = reset, nrt = p.DailyReset, rc = p.DailyClaimed };
        }

        private string DailyReward(Call c)
        {
            var p = c.Player;
            var id = c["dailyId"];
            var settings = Rules.C.DailyQuests?.FirstOrDefault(x => x.DailyId == id);
            if (settings == null || settings.Rewards == null || settings.Rewards.Count == 0 || p.DailyClaimed.Contains(id))
            {
                return Json(new { success = false, r = false, nrt = p.DailyReset, rc = p.DailyClaimed });
            }
            var daily = new DailyQuests.DailyQuestService();
            typeof(DailyQuests.DailyQuestService).GetField("_settings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(daily, Rules.Settings);
            var reward = daily.GetRewardSettings(id, p.Level);
            p.Hard += reward.RewardHard;
            p.Soft += reward.RewardSoft;
            Rules.AddExp(p, reward.Xp);
            p.DailyClaimed.Add(id);
            return Json(new { success = true, hard = p.Hard, soft = p.Soft, level = p.Level, xp = p.Exp, deltaXp = reward.Xp, r = false, nrt = p.DailyReset, rc = p.DailyClaimed });
        }

        // Rewarded videos pay by level; after AttemptsCount videos the next one waits CoolDownMinutes.
        private string GrantAdReward(Call c)
        {
            var p = c.Player;
            var list = Rules.C.RewardedVideoSettingsList ?? new List<RewardedVideoSettings>();
            var settings = list.FirstOrDefault(x => x.MaxLevel >= p.Level) ?? list.LastOrDefault();
            if (settings != null && c.Now >= p.AdNextReset && p.Level >= Rules.C.rewardedVideoMinHeroLevel)
            {
                p.Hard += settings.Celestium;
                if (++p.AdCount >= Math.Max(1, settings.AttemptsCount))
                {
                    p.AdCount = 0;
                    p.AdNextReset = c.Now + settings.CoolDownMinutes * 60L;
                }
            }
            return Json(new { d = new { nrt = p.AdNextReset }, h = p.Hard });
        }

        private string GrantTutorialResources(Call c)
        {
            var p = c.Player;
            var id = c.Str("resourcesId");
            var packs = Rules.C.TutorialSettings?.Packs ?? new List<Tutorial.Situational.TutorialSettings.ResourcesPack>();
            if (!packs.Any(x => x.Id == id))
            {
                throw Reject("unknown tutorial pack " + id);
            }
            var pack = packs.First(x => x.Id == id);
            if (!p.Tutorials.ResourcePacks.Contains(id))
            {
                p.Tutorials.ResourcePacks.Add(id);
                p.Soft += (int)pack.Soft;
                p.Hard += (int)pack.Hard;
                p.Chips += (int)pack.Chips;
                p.GoldChips += (int)pack.GoldChips;
                // A module's parameter pays its next upgrade step, as the slot number and the scanner energy pay their prices.
                if (!string.IsNullOrEmpty(pack.ModuleId) && pack.ParameterId != Data.Modules.ModuleParameterType.None)
                {
                    var step = NextStepResources(p, pack.ModuleId, pack.ParameterId);
                    p.Soft += step.soft;
                    p.Chips += step.chips;
                    p.Hard += step.hard;
                }
                foreach (var coordinates in pack.GalaxyCoordinates ?? new List<string>())
                {
                    AddCoordinates(p, coordinates);
                }
                Rules.AddBooster(p, pack.BoosterId, 1);
                if (pack.GalaxyCoordinatesSlotNumber > 0)
                {
                    var price = SlotPrice(pack.GalaxyCoordinatesSlotNumber);
                    p.Soft += (int)price.soft;
                    p.Hard += (int)price.hard;
                }
                if (pack.ResourcesToRestoreScannerEnergy)
                {
                    p.Hard += RestorePrice(p, c.Now);
                }
            }
            return Json(new { td = p.Tutorials, c = Currency(p), ged = Galaxy(p, c.Now), bs = p.Boosters });
        }
    }
}
