// Stand-in for the game server (not available here): slots, ships and builds, repairs, mods, schemes, win streaks, ship trials.
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.ShipTrial;
using Newtonsoft.Json;

namespace GameServer
{
    public partial class GameServer
    {
        private void AddShipyardRoutes()
        {
            Route("GetShipData", c => Json(Ships(c.Player, c.Now)));
            Route("GetTimers", c =>
            {
                var ships = Ships(c.Player, c.Now);
                return Json(new Dictionary<string, string> { ["repairTime"] = ships["repairTime"], ["durability"] = ships["durability"], ["serverTime"] = c.Now.ToString() });
            });
            Route("BuyShip", BuyShip);
            Route("BuySlot", BuySlot);
            Route("UploadShip", UploadShip);
            Route("ChangeActiveBuild", c =>
            {
                var s = Rules.ShipSlot(c.Player, c.Int("slot"));
                s.Data.BuildIndex = BuildIndex(s, c.Int("buildIndex"));
                s.BattleReady = c.Flag("battleReady");
                s.Data.playerName = c.Player.Nickname;
                return "ok";
            });
            Route("ClearBuild", c =>
            {
                var s = Rules.ShipSlot(c.Player, c.Int("slot"));
                var build = s.Data.Builds[BuildIndex(s, c.Int("buildIndex"))];
                build.Main?.Cells.Clear();
                build.Supports?.ForEach(x => x.Cells.Clear());
                return "ok";
            });
            Route("CopyBuild", c =>
            {
                var s = Rules.ShipSlot(c.Player, c.Int("slot"));
                var from = s.Data.Builds[BuildIndex(s, c.Int("sourceBuildIndex"))];
                s.Data.Builds[BuildIndex(s, c.Int("destinationBuildIndex"))] = Copy(from);
                return "ok";
            });
            Route("InstantRepair", InstantRepair);
            Route("UpgradeShip", UpgradeShip);
            Route("ResearchShip", c => Json(Research(c.Player, c.Str("shipId"), -1)));
            Route("ResearchShipMod", c => Json(Research(c.Player, c.Str("shipId"), c.Int("mod", -1))));
            Route("SellShipSchemes", SellSchemes);
            Route("GetSchemeData", c => Json(c.Player.Schemes));
            Route("ClaimWinStreakReward", ClaimWinStreak);
            Route("TryShip", TryShip);
            Route("CancelShipTrial", CancelTrial);
            Route("GetShipTrialData", c => Json(new { t = Trials(c.Player, c.Now) }));
            Route("CheatResetShipTrials", c =>
            {
                foreach (var s in c.Player.Slots.Where(s => s.TrialId != null).ToList())
                {
                    EndTrialSlot(c.Player, s);
                }
                c.Player.Trials.Clear();
                RefreshTrials(c.Player, c.Now);
                return Json(new { t = Trials(c.Player, c.Now) });
            });
            Route("TakeReferredShip", TakeReferredShip);
        }

        private static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        private static int BuildIndex(SlotState s, int index)
        {
            if (index < 0 || index >= s.Data.Builds.Count)
            {
                throw Reject("build " + index + " does not exist");
            }
            return index;
        }

        // {ships, repairTime, durability}: one entry per open slot, null for an empty one.
        internal Dictionary<string, string> Ships(PlayerState p, long now)
        {
            return new Dictionary<string, string>
            {
                ["ships"] = Json(p.Slots.Select(s => s.Data).ToList()),
                ["repairTime"] = Json(p.Slots.Select(s => (int)Math.Max(0, s.RepairEnd - now)).ToList()),
                ["durability"] = Json(p.Slots.Select(s => s.Data == null ? 0 : s.Durability).ToList())
            };
        }

        private string BuyShip(Call c)
        {
            var p = c.Player;
            var bp = Rules.NeedBp(c.Str("data"));
            var slot = Rules.Slot(p, c.Int("slot", -1));
            if (slot.TrialId != null)
            {
                throw Reject("slot holds a trial ship");
            }
            if (bp.SchemeCost > 0 && p.Schemes.UnlockedShips.All(u => u.ShipId != bp.name))
            {
                throw Reject(bp.name + " is not researched");
            }
            if (c.Flag("locked"))
            {
                Rules.Pay(p, 0, bp.hc);
            }
            else
            {
                // The level requirement is the client's (BuyUI): in the first-time flow it counts the flow's
                // own level, which the server does not see.
                Rules.PaySoft(p, bp.cst);
            }
            Rules.PlaceShip(p, c.Int("slot"), bp.name);
            return Json(new { s = p.Soft, h = p.Hard });
        }

        private string BuySlot(Call c)
        {
            var p = c.Player;
            var prices = Rules.C.slotPrices ?? new List<int>();
            var index = p.Slots.Count - Rules.C.freeSlots;
            var success = p.Slots.Count < Rules.Slots && index >= 0 && index < prices.Count && p.Hard >= prices[index];
            if (success)
            {
                p.Hard -= prices[index];
                p.Slots.Add(new SlotState());
            }
            return Json(new { success, newSoftValue = p.Soft, newHardValue = p.Hard });
        }

        private string UploadShip(Call c)
        {
            var p = c.Player;
            var s = Rules.ShipSlot(p, c.Int("slot"));
            var index = BuildIndex(s, c.Int("buildIndex"));
            var build = Serializer.CustomSerializer.Deserialize<ShipBuildData>(c.Str("data"));
            var saved = s.Data.CurrentBuildData;
            if (build?.Main == null || build.Main.Blueprint != saved.Main.Blueprint)
            {
                throw Reject("uploaded build is not the slot's ship");
            }
            // Mods are bought (UpgradeShip), so the stored masks win over the uploaded ones.
            build.Main.ModMask = saved.Main.ModMask;
            var supportMask = saved.Supports?.FirstOrDefault()?.ModMask ?? 0;
            build.Supports?.ForEach(x => x.ModMask = supportMask);
            if (build.Supports == null)
            {
                build.Supports = saved.Supports;
            }
            // The uploaded build becomes the active one (BuildUi sends ChangeActiveBuild only when no upload is needed).
            s.Data.Builds[index] = build;
            s.Data.BuildIndex = index;
            s.Data.playerName = p.Nickname;
            s.BattleReady = c.Flag("battleReady");
            return "ok";
        }

        private string InstantRepair(Call c)
        {
            var p = c.Player;
            var s = Rules.ShipSlot(p, c.Int("slot"));
            var bp = Rules.NeedBp(Rules.MainBlueprint(s));
            if (c.Flag("forFree"))
            {
                var chest = p.Purchases.Chests.Concat(p.FreeOffers.Chests).FirstOrDefault(x => x.FreeRepairsCountLeft > 0)
                            ?? throw Reject("no free repairs left");
                chest.FreeRepairsCountLeft--;
            }
            else if (c.Int("price") == 0 && p.Level >= Rules.C.RepairForAdLevel)
            {
                // Repair for a watched ad (RepairForAdvertisementButton keeps its own limit).
            }
            else
            {
                var left = s.RepairEnd > 0 ? s.RepairEnd - c.Now : (s.Durability <= 0 ? bp.rt * 60L : 0);
                var price = bp.rt > 0 ? (int)Math.Ceiling(bp.rc * (double)left / (bp.rt * 60.0)) : 0;
                Rules.Pay(p, 0, price);
            }
            s.RepairEnd = 0;
            s.Durability = s.TrialId != null ? s.Durability : bp.d;
            return Json(new { p = p.Purchases, f = p.FreeOffers, c = Currency(p) });
        }

        private string UpgradeShip(Call c)
        {
            var p = c.Player;
            var s = Rules.ShipSlot(p, c.Int("slot"));
            var index = c.Int("upgrade", -1);
            var support = c.Flag("support");
            var main = Rules.NeedBp(Rules.MainBlueprint(s));
            var ship = support ? Rules.NeedBp(main.sname) : main;
            if (index < 0 || index >= ship.mData.Count)
            {
                throw Reject("no mod " + index + " on " + ship.name);
            }
            var mod = ship.mData[index];
            var bit = 1 << index;
            var current = support ? s.Data.CurrentBuildData.Supports?.FirstOrDefault()?.ModMask ?? 0 : s.Data.CurrentBuildData.Main.ModMask;
            if ((current & bit) != 0)
            {
                throw Reject("mod already bought");
            }
            if (!support && mod.SchemeCost > 0 && !p.Schemes.UnlockedShips.Any(u => u.ShipId == ship.name && (u.ModMask & bit) != 0))
            {
                throw Reject("mod is not researched");
            }
            var cost = support ? Math.Max(1, (int)Math.Floor(mod.HardCost * main.SupportModPriceMultiplier * main.ssc)) : mod.HardCost;
            Rules.Pay(p, 0, cost);
            foreach (var build in s.Data.Builds)
            {
                if (support)
                {
                    build.Supports?.ForEach(x => x.ModMask |= bit);
                }
                else
                {
                    build.Main.ModMask |= bit;
                }
            }
            return Json(new { newHardValue = p.Hard });
        }

        private ShipSchemesData Research(PlayerState p, string shipId, int mod)
        {
            var bp = Rules.NeedBp(shipId);
            var unlocked = p.Schemes.UnlockedShips.FirstOrDefault(u => u.ShipId == bp.name);
            long cost;
            if (mod < 0)
            {
                if (unlocked != null)
                {
                    throw Reject(bp.name + " is already researched");
                }
                cost = bp.SchemeCost;
            }
            else
            {
                if (mod >= bp.mData.Count || (unlocked != null && (unlocked.ModMask & (1 << mod)) != 0))
                {
                    throw Reject("mod " + mod + " cannot be researched");
                }
                if (unlocked == null && bp.SchemeCost > 0)
                {
                    throw Reject(bp.name + " is not researched");
                }
                cost = bp.mData[mod].SchemeCost;
            }
            var scheme = p.Schemes.Schemes.FirstOrDefault(x => x.Id == bp.name);
            if ((scheme?.Count ?? 0) < cost)
            {
                throw Reject("not enough schemes");
            }
            Rules.AddSchemes(p, bp.name, -(int)cost);
            if (unlocked == null)
            {
                unlocked = new ShipUnlockData { ShipId = bp.name };
                p.Schemes.UnlockedShips.Add(unlocked);
            }
            if (mod >= 0)
            {
                unlocked.ModMask |= 1 << mod;
            }
            return p.Schemes;
        }

        private string SellSchemes(Call c)
        {
            var p = c.Player;
            var scheme = p.Schemes.Schemes.FirstOrDefault(x => x.Id == c["id"]);
            if (scheme == null || scheme.Count <= 0)
            {
                throw Reject("no schemes to sell");
            }
            p.Soft += (int)Rules.HardToSoft(scheme.Count);
            p.Schemes.Schemes.Remove(scheme);
            return Json(new { s = p.Schemes, c = Currency(p) });
        }

        private string ClaimWinStreak(Call c)
        {
            var p = c.Player;
            var slot = c.Int("slot");
            var s = Rules.ShipSlot(p, slot);
            if (s.Data.CanClaimWinStreakReward)
            {
                p.Hard += Rules.NeedBp(Rules.MainBlueprint(s)).WinStreakReward;
                s.Data.CanClaimWinStreakReward = false;
            }
            return Json(new { newHard = p.Hard, slot, winStreakReward = s.Data.CanClaimWinStreakReward });
        }

        // Ship trials: offered by level (ShipTrialSettings), tried in a slot with the trial's durability, then offered for sale.
        private void RefreshTrials(PlayerState p, long now)
        {
            foreach (var settings in Rules.C.ShipTrials ?? new List<ShipTrialSettings>())
            {
                if (!settings.IsActive || Rules.Bp(settings.ShipId) == null)
                {
                    continue;
                }
                var t = p.Trials.FirstOrDefault(x => x.Id == settings.Id);
                if (t == null)
                {
                    if (p.Level < settings.PreviewLevel || (settings.MaxLevel > 0 && p.Level > settings.MaxLevel))
                    {
                        continue;
                    }
                    t = new TrialState { Id = settings.Id, State = ShipTrialState.Preview };
                    p.Trials.Add(t);
                }
                if (t.State == ShipTrialState.Preview && p.Level >= settings.MinLevel)
                {
                    t.State = ShipTrialState.AvailableToTry;
                    t.TryEnd = now + settings.TryOfferTime;
                }
                if (t.State == ShipTrialState.AvailableToTry && now >= t.TryEnd)
                {
                    t.State = ShipTrialState.NotAvailable;
                }
                var slot = t.Slot >= 0 && t.Slot < p.Slots.Count && p.Slots[t.Slot].TrialId == t.Id ? p.Slots[t.Slot] : null;
                if (t.State == ShipTrialState.Trial && (slot == null || slot.Durability <= 0))
                {
                    t.State = ShipTrialState.AvailableToBuy;
                    t.BuyEnd = now + settings.BuyOfferTime;
                }
                if (t.State == ShipTrialState.AvailableToBuy && now >= t.BuyEnd)
                {
                    t.State = ShipTrialState.NotAvailable;
                    if (slot != null)
                    {
                        EndTrialSlot(p, slot);
                    }
                }
            }
        }

        private static object Trials(PlayerState p, long now) => p.Trials.Select(t => new
        {
            id = t.Id,
            st = t.State,
            ttl = Math.Max(0, t.TryEnd - now),
            btl = Math.Max(0, t.BuyEnd - now),
            slot = t.Slot
        }).ToList();

        private void EndTrialSlot(PlayerState p, SlotState s)
        {
            var before = s.BeforeTrial ?? new SlotState();
            s.Data = before.Data;
            s.Durability = before.Durability;
            s.RepairEnd = before.RepairEnd;
            s.BattleReady = before.BattleReady;
            s.WinStreak = before.WinStreak;
            s.TrialId = null;
            s.BeforeTrial = null;
        }

        private string TrialAnswer(PlayerState p, long now)
        {
            var answer = Ships(p, now);
            answer["shipTrialData"] = Json(Trials(p, now));
            return Json(answer);
        }

        private string TryShip(Call c)
        {
            var p = c.Player;
            var id = c.Str("shipTrialId");
            var t = p.Trials.FirstOrDefault(x => x.Id == id);
            var settings = Rules.C.ShipTrials.FirstOrDefault(x => x.Id == id);
            if (t == null || settings == null || (t.State != ShipTrialState.AvailableToTry && t.State != ShipTrialState.Preview))
            {
                throw Reject("trial " + id + " is not available");
            }
            var index = c.Int("slot", -1);
            var s = Rules.Slot(p, index);
            if (s.TrialId != null)
            {
                throw Reject("slot already holds a trial");
            }
            var before = Copy(s);
            Rules.PlaceShip(p, index, settings.ShipId);
            s.BeforeTrial = before;
            s.TrialId = id;
            s.Data.IsTrial = true;
            s.Durability = settings.Durability;
            t.State = ShipTrialState.Trial;
            t.Slot = index;
            return TrialAnswer(p, c.Now);
        }

        private string CancelTrial(Call c)
        {
            var p = c.Player;
            var index = c.Int("slot", -1);
            var id = c["shipTrialId"];
            var t = p.Trials.FirstOrDefault(x => x.Id == id) ?? p.Trials.FirstOrDefault(x => x.Slot == index && x.State == ShipTrialState.Trial);
            var s = Rules.Slot(p, index);
            if (s.TrialId != null && (t == null || s.TrialId == t.Id))
            {
                EndTrialSlot(p, s);
            }
            if (t != null && (t.State == ShipTrialState.Trial || t.State == ShipTrialState.AvailableToBuy))
            {
                if (t.State == ShipTrialState.Trial)
                {
                    t.BuyEnd = c.Now + (Rules.C.ShipTrials.FirstOrDefault(x => x.Id == t.Id)?.BuyOfferTime ?? 0);
                }
                t.State = t.BuyEnd > c.Now ? ShipTrialState.AvailableToBuy : ShipTrialState.NotAvailable;
            }
            return TrialAnswer(p, c.Now);
        }

        private string TakeReferredShip(Call c)
        {
            var p = c.Player;
            var ship = p.Referred.Ships.FirstOrDefault(x => x.Id == c["shipId"]);
            if (ship == null)
            {
                return Json(new { success = false });
            }
            Rules.PlaceShip(p, c.Int("slot", -1), ship.Id);
            p.Referred.Ships.Remove(ship);
            return Json(new { success = true, referredShips = Json(p.Referred) });
        }
    }
}
