// Stand-in for the game server (not available here): league and class matchmaking, battle verification, FFA and campaigns.
using System;
using System.Collections.Generic;
using System.Linq;
using Campaign.Data;
using Data;
using Data.Matchmaking;
using GameResources;
using Newtonsoft.Json;

namespace GameServer
{
    public partial class GameServer
    {
        private const int EloFactor = 32;
        private const int FfaFleets = 4;
        private const int FfaMaxShips = 9;
        private const int RetentionBattlesKept = 10;

        private void AddBattleRoutes()
        {
            Route("FindLeagueOpponent", FindLeagueOpponent);
            Route("VerifyBattleResult", VerifyBattle);
            Route("GetClassBattleData", c => Json(ClassData(c.Player, c.Now)));
            Route("FindClassOpponent", FindClassOpponent);
            Route("VerifyClassBattle", VerifyClassBattle);
            Route("PurchaseFFAShip", PurchaseFfaShip);
            Route("EnterFFABattle", EnterFfa);
            Route("GetFFAData", c => Json(new { t = Math.Max(0, c.Player.FfaReady - c.Now), s = c.Player.FfaShips }));
            Route("CompleteCampaignMission", CompleteMission);
            Route("TakeCampaignReward", TakeCampaignReward);
            Route("GetCampaignData", c => Json(new { campaigns = c.Player.Campaigns }));
        }

        // Other players' battle-ready ships, closest rating first.
        private List<(PlayerState owner, SlotState slot)> Candidates(PlayerState p, Func<ShipGridData, bool> filter)
        {
            return Others(p)
                .SelectMany(o => o.Slots.Where(s => s.BattleReady && s.TrialId == null && Rules.MainBlueprint(s) != null).Select(s => (o, s)))
                .Where(x => Rules.Bp(Rules.MainBlueprint(x.s)) is ShipGridData bp && filter(bp))
                .OrderBy(x => Math.Abs(x.o.Rating - p.Rating))
                .ToList();
        }

        private static OpponentData Opponent(PlayerState owner, SlotState slot) => new OpponentData
        {
            Ship = slot.Data.CurrentBuildData,
            PlayerName = owner.Nickname ?? "Player " + owner.Id,
            ModulesData = owner.Modules
        };

        private string FindLeagueOpponent(Call c)
        {
            var p = c.Player;
            var slot = c.Int("slot");
            var bp = Rules.NeedBp(Rules.MainBlueprint(Rules.ShipSlot(p, slot)));
            var candidates = Candidates(p, _ => true);
            if (candidates.Count == 0)
            {
                p.Battle = c.Flag("practice") ? null : new PendingBattle { Slot = slot, EnemyRating = p.Rating };
                return Json(new { opponent = "empty" });
            }
            if (c.Flag("reroll"))
            {
                if (c.Flag("free"))
                {
                    var chest = p.Purchases.Chests.Concat(p.FreeOffers.Chests).FirstOrDefault(x => x.FreeOpponentsAvoidLeft > 0)
                                ?? throw Reject("no free rerolls left");
                    chest.FreeOpponentsAvoidLeft--;
                }
                else if (c.Flag("ad"))
                {
                    if (c.Now < p.RerollForAdCooldownEnd)
                    {
                        throw Reject("reroll for ad is cooling down");
                    }
                    if (++p.RerollForAdCount >= Rules.C.RerollForAdLimit)
                    {
                        p.RerollForAdCount = 0;
                        p.RerollForAdCooldownEnd = c.Now + Rules.C.RerollForAdCooldown;
                    }
                }
                else
                {
                    Rules.Pay(p, 0, bp.rrc);
                }
            }
            var pick = candidates[_random.Next(Math.Min(3, candidates.Count))];
            p.Battle = c.Flag("practice") ? null : new PendingBattle
            {
                Slot = slot,
                EnemyRating = pick.owner.Rating,
                EnemyBlueprint = Rules.MainBlueprint(pick.slot),
                EnemyId = pick.owner.Id,
                EnemySlot = pick.owner.Slots.IndexOf(pick.slot)
            };
            return Json(new
            {
                opponent = Json(Opponent(pick.owner, pick.slot)),
                rating = pick.owner.Rating,
                newHardValue = p.Hard,
                nextRerollPrice = bp.rrc,
                rerollForAdCount = p.RerollForAdCount,
                rerollForAdCooldownEnd = p.RerollForAdCooldownEnd,
                purchasesData = Json(p.Purchases),
                freeOffersData = Json(p.FreeOffers)
            });
        }

        // The replay is the client's RecordData summary; a damage ratio above 1 cannot happen.
        private static RecordData ReadReplay(string replay)
        {
            try
            {
                var record = JsonConvert.DeserializeObject<RecordData>(replay ?? "");
                if (record == null || record.dr < 0 || record.dr > 1.0001f || record.modulesKilled < 0 || record.modulesLost < 0
                    || record.slotsDestroyed > Math.Max(1, record.tp))
                {
                    return null;
                }
                return record;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static int EloDelta(int rating, int enemy, bool win)
        {
            var expected = 1.0 / (1.0 + Math.Pow(10, (enemy - rating) / 400.0));
            return (int)Math.Round(EloFactor * ((win ? 1 : 0) - expected));
        }

        // Durability loss after a battle; at zero the repair timer starts (trial ships end instead).
        private void Wear(SlotState s, bool win, long now)
        {
            var bp = Rules.Bp(Rules.MainBlueprint(s));
            if (bp == null || (bp.d <= 0 && s.TrialId == null))
            {
                return;
            }
            s.Durability = Math.Max(0, s.Durability - (win ? Rules.C.durabilityLossOnWin : Rules.C.durabilityLossOnLoss));
            if (s.Durability == 0 && s.TrialId == null && s.RepairEnd == 0)
            {
                s.RepairEnd = now + bp.rt * 60L;
            }
        }

        private void WinStreak(SlotState s, bool win)
        {
            s.WinStreak = win ? s.WinStreak + 1 : 0;
            if (Rules.C.WinStreakCount > 0 && s.WinStreak >= Rules.C.WinStreakCount)
            {
                s.WinStreak = 0;
                s.Data.CanClaimWinStreakReward = true;
            }
        }

        private string VerifyBattle(Call c)
        {
            var p = c.Player;
            var battle = p.Battle;
            if (battle == null || battle.Class || battle.Slot >= p.Slots.Count || Rules.MainBlueprint(p.Slots[battle.Slot]) == null)
            {
                return "";
            }
            p.Battle = null;
            var record = ReadReplay(c["replay"]);
            if (record == null)
            {
                return "Cheater";
            }
            var s = p.Slots[battle.Slot];
            var enemy = Rules.Bp(battle.EnemyBlueprint) ?? Rules.NeedBp(Rules.MainBlueprint(s));
            var share = record.result ? 1.0 : Math.Min(1.0, Math.Max(0.0, record.dr)) / 2;
            var loot = Rules.C.lootData;
            var soft = (int)Math.Round(enemy.rm * share * (loot != null && loot.softMultiplier > 0 ? loot.softMultiplier : 1));
            var xp = (int)Math.Round(enemy.xp * share * (loot != null && loot.xpMultiplier > 0 ? loot.xpMultiplier : 1));
            p.Soft += soft;
            Rules.AddExp(p, xp);
            p.Rating = Math.Max(0, p.Rating + EloDelta(p.Rating, battle.EnemyRating, record.result));
            Wear(s, record.result, c.Now);
            WinStreak(s, record.result);
            Defended(FindPlayer(battle.EnemyId), battle.EnemySlot, Rules.NeedBp(Rules.MainBlueprint(s)), !record.result);
            return Json(new { rewardMoney = soft, xp, rating = p.Rating, enemyRating = battle.EnemyRating, winStreakReward = s.Data.CanClaimWinStreakReward });
        }

        // The owner of the ship fought against, told at the next login; a win pays as the attacker's win would.
        private void Defended(PlayerState owner, int slot, ShipGridData attacker, bool win)
        {
            if (owner == null)
            {
                return;
            }
            var soft = win ? attacker.rm : 0;
            var xp = win ? attacker.xp : 0;
            owner.Soft += soft;
            Rules.AddExp(owner, xp);
            owner.RetentionBattles.Add(new RetentionBattleData { slot = slot, blueprint = attacker.name, result = win, rewardXP = xp, rewardMoney = soft });
            if (owner.RetentionBattles.Count > RetentionBattlesKept)
            {
                owner.RetentionBattles.RemoveAt(0);
            }
        }

        private object ClassData(PlayerState p, long now) => new
        {
            r = p.ClassReset,
            c = p.ClassBattles.Select(kv => new { c = kv.Key, f = kv.Value[0], p = kv.Value[1] }).ToList()
        };

        private string FindClassOpponent(Call c)
        {
            var p = c.Player;
            var slot = c.Int("slot");
            var bp = Rules.NeedBp(Rules.MainBlueprint(Rules.ShipSlot(p, slot)));
            var settings = Rules.C.ClassBattles ?? throw Reject("no class battles in the config");
            if (p.Level < settings.RequiredLevel)
            {
                throw Reject("class battles need level " + settings.RequiredLevel);
            }
            var category = settings.GetCategorySettings(bp.Class) ?? throw Reject("no class battles for class " + bp.Class);

            OpponentData opponent;
            int enemyRating;
            var candidates = Candidates(p, x => x.Class == bp.Class);
            if (candidates.Count > 0)
            {
                var pick = candidates[_random.Next(Math.Min(3, candidates.Count))];
                opponent = Opponent(pick.owner, pick.slot);
                enemyRating = pick.owner.Rating;
            }
            else
            {
                // The client's own enemy ships (Resources/EnemyShips), the same class first.
                var local = Rules.EnemyShips.Select(Serializer.CustomSerializer.Deserialize<OpponentData>).Where(o => o?.Ship?.Main != null).ToList();
                var same = local.Where(o => Rules.Bp(o.Ship.Main.Blueprint)?.Class == bp.Class).ToList();
                var pool = same.Count > 0 ? same : local;
                if (pool.Count == 0)
                {
                    throw new ServerError(OpponentNotFound, "no class opponent");
                }
                opponent = pool[_random.Next(pool.Count)];
                enemyRating = p.Rating;
            }

            if (!p.ClassBattles.TryGetValue(bp.Class, out var played))
            {
                p.ClassBattles[bp.Class] = played = new int[2];
            }
            if (played[0] < category.FreeBattles)
            {
                played[0]++;
            }
            else
            {
                Rules.PaySoft(p, (long)category.CostInCredits * (played[1] + 1));
                played[1]++;
            }
            p.Battle = new PendingBattle { Slot = slot, Class = true, EnemyRating = enemyRating, EnemyBlueprint = opponent.Ship.Main.Blueprint };
            return Json(new { r = enemyRating, o = opponent, s = p.Soft, h = p.Hard, cd = ClassData(p, c.Now) });
        }

        private string VerifyClassBattle(Call c)
        {
            var p = c.Player;
            var battle = p.Battle;
            if (battle == null || !battle.Class || battle.Slot >= p.Slots.Count || Rules.MainBlueprint(p.Slots[battle.Slot]) == null)
            {
                return "Cheater";
            }
            p.Battle = null;
            var record = ReadReplay(c["replay"]);
            if (record == null)
            {
                return "Cheater";
            }
            var s = p.Slots[battle.Slot];
            var bp = Rules.NeedBp(Rules.MainBlueprint(s));
            var delta = new List<GameResource>();
            if (record.result)
            {
                var league = Rules.C.LeagueConfig?.Leagues?.Where(l => l.MinRating <= p.Rating).OrderBy(l => l.MinRating).LastOrDefault();
                delta = Rules.Roll(league?.ClassBattleLootTableId, _random);
                var chips = Rules.C.ClassBattles?.GetCategorySettings(bp.Class)?.Chips ?? 0;
                if (delta.Count == 0 && chips > 0)
                {
                    delta.Add(new GameResource { GameResourceType = GameResourceType.Chip, Count = chips });
                }
                Grant(p, delta, c.Now);
            }
            Wear(s, record.result, c.Now);
            WinStreak(s, record.result);
            p.ClassWinStreak = record.result ? p.ClassWinStreak + 1 : 0;
            return Json(new { wc = p.ClassWinStreak, wr = s.Data.CanClaimWinStreakReward, res = LootAnswer(p, c.Now, delta) });
        }

        private int FfaPrice(ShipGridData bp) => (int)Math.Ceiling(bp.cst * Rules.C.ffaPriceMultiplier) + bp.ffae;

        private string PurchaseFfaShip(Call c)
        {
            var p = c.Player;
            var bp = Rules.NeedBp(c.Str("bp"));
            if (p.Level < Rules.C.ffaLevelRequirement || p.FfaShips.Count >= FfaMaxShips)
            {
                throw Reject("fleet is full or locked");
            }
            Rules.PaySoft(p, FfaPrice(bp));
            p.FfaShips.Add(bp.name);
            return Json(new { s = p.Soft, h = p.Hard });
        }

        private class FfaShip
        {
            public string Name;
            public float Attack;
            public float Health;
            public bool Alive = true;
        }

        // A free-for-all round: every fleet strikes a random other fleet; damage destroys its weakest ships first.
        private string EnterFfa(Call c)
        {
            var p = c.Player;
            var config = Rules.C;
            if (p.FfaShips.Count == 0 || c.Now < p.FfaReady || p.Level < config.ffaLevelRequirement)
            {
                throw Reject("FFA is not available");
            }
            var fleets = new List<(string name, List<FfaShip> ships)> { (p.Nickname ?? "", Fleet(p.FfaShips)) };
            foreach (var other in Others(p).Where(o => o.FfaShips.Count > 0 && o.Nickname != null).OrderBy(_ => _random.Next()).Take(FfaFleets - 1))
            {
                fleets.Add((other.Nickname, Fleet(other.FfaShips)));
            }
            var pool = config.blueprints.Values.Where(b => b.lr <= Math.Max(1, p.Level) && b.ShipVisibility == 0 && b.cst > 0).ToList();
            while (fleets.Count < FfaFleets && pool.Count > 0)
            {
                fleets.Add(("Fleet " + (fleets.Count + 1), Fleet(Enumerable.Range(0, p.FfaShips.Count).Select(_ => pool[_random.Next(pool.Count)].name))));
            }
            var targets = fleets.Select((f, i) => Enumerable.Range(0, fleets.Count).Where(j => j != i).OrderBy(_ => _random.Next()).First()).ToList();
            var kills = new List<string>();
            var strikes = fleets.Select(f => f.ships.Sum(x => x.Attack) * (1 + (float)_random.NextDouble() * config.ffaRandomAttackBoost)).ToList();
            for (int i = 0; i < fleets.Count; i++)
            {
                var damage = strikes[i];
                foreach (var ship in fleets[targets[i]].ships.Where(x => x.Alive).OrderBy(x => x.Health))
                {
                    if (damage < ship.Health)
                    {
                        break;
                    }
                    damage -= ship.Health;
                    ship.Alive = false;
                    if (i == 0)
                    {
                        kills.Add(ship.Name);
                    }
                }
            }
            var xp = (int)Math.Round(kills.Sum(k => Rules.NeedBp(k).xp) * config.ffaEnemyExpMulti);
            var hard = (int)Math.Round(kills.Sum(k => Rules.NeedBp(k).hrm) * config.ffaEnemyHardMulti);
            p.Hard += hard;
            Rules.AddExp(p, xp);
            foreach (var lost in fleets[0].ships.Where(x => !x.Alive))
            {
                p.FfaShips.Remove(lost.Name);
            }
            p.FfaReady = c.Now + config.ffaTimer;
            return Json(new FFADataTorlevik
            {
                xpReward = xp,
                hardReward = hard,
                ffaCD = (int)config.ffaTimer,
                destroyedByPlayer = kills,
                replay = fleets.Select((f, i) => new FFADataTorlevik.FFAReplayTorlevik
                {
                    nickname = f.name,
                    target = fleets[targets[i]].name,
                    ships = f.ships.Select((x, j) => new FFADataTorlevik.FFAShips { ship = x.Name, alive = x.Alive, commander = j == 0 }).ToList()
                }).ToList()
            });
        }

        private List<FfaShip> Fleet(IEnumerable<string> names)
        {
            var list = names.Select(Rules.Bp).Where(b => b != null).OrderByDescending(b => b.lr).ToList();
            var count = list.Count;
            return list.Select(b => new FfaShip
            {
                Name = b.name,
                Attack = Math.Max(1, b.sa) * (1 + count * Rules.C.ffaFlagDmgBonus),
                Health = Math.Max(1, b.sd) * (1 + count * Rules.C.ffaFlagHPBonus)
            }).ToList();
        }

        // Missions open in list order; a reward opens when its mission is won (or at once without a mission).
        private void RefreshCampaigns(PlayerState p)
        {
            foreach (var settings in Rules.Campaigns)
            {
                var data = p.Campaigns.FirstOrDefault(x => x.Id == settings.Id);
                if (data == null)
                {
                    data = new CampaignData { Id = settings.Id };
                    p.Campaigns.Add(data);
                }
                CampaignActionData Action(string id)
                {
                    var action = data.Actions.FirstOrDefault(a => a.Id == id);
                    if (action == null)
                    {
                        action = new CampaignActionData { Id = id };
                        data.Actions.Add(action);
                    }
                    return action;
                }
                for (int i = 0; i < settings.Missions.Count; i++)
                {
                    var action = Action(settings.Missions[i].Id);
                    if (!action.IsCompleted)
                    {
                        action.State = i == 0 || Action(settings.Missions[i - 1].Id).IsCompleted ? CampaignActionState.Available : CampaignActionState.Unavailable;
                    }
                }
                foreach (var reward in settings.Rewards)
                {
                    var action = Action(reward.Id);
                    if (!action.IsCompleted)
                    {
                        action.State = string.IsNullOrEmpty(reward.MissionId) || Action(reward.MissionId).IsCompleted ? CampaignActionState.Available : CampaignActionState.Unavailable;
                    }
                }
            }
        }

        private void FreeCampaigns(PlayerState p)
        {
            RefreshCampaigns(p);
            foreach (var settings in Rules.Campaigns)
            {
                var data = p.Campaigns.First(x => x.Id == settings.Id);
                foreach (var action in data.Actions.Where(a => settings.Missions.Any(m => m.Id == a.Id)))
                {
                    action.State = CampaignActionState.Completed;
                }
            }
            RefreshCampaigns(p);
        }

        private string CompleteMission(Call c)
        {
            var p = c.Player;
            var data = p.Campaigns.FirstOrDefault(x => x.Id == c["campaignId"]) ?? throw Reject("unknown campaign");
            var action = data.Actions.FirstOrDefault(a => a.Id == c["missionId"]);
            var success = action != null && action.State == CampaignActionState.Available && Rules.Campaigns.Any(s => s.Id == data.Id && s.Missions.Any(m => m.Id == action.Id));
            if (success && c.Flag("win"))
            {
                action.State = CampaignActionState.Completed;
                RefreshCampaigns(p);
            }
            return Json(new { success, campaign = data });
        }

        private string TakeCampaignReward(Call c)
        {
            var p = c.Player;
            var settings = Rules.Campaigns.FirstOrDefault(s => s.Id == c["campaignId"]) ?? throw Reject("unknown campaign");
            var data = p.Campaigns.First(x => x.Id == settings.Id);
            var reward = settings.Rewards.FirstOrDefault(r => r.Id == c["rewardId"]);
            var action = data.Actions.FirstOrDefault(a => a.Id == reward?.Id);
            var success = action != null && action.State == CampaignActionState.Available;
            if (success)
            {
                action.State = CampaignActionState.Completed;
                p.Soft += reward.SoftCurrency;
                p.Hard += reward.HardCurrency;
                Rules.AddExp(p, reward.Experience);
                Rules.AddTech(p, new[] { reward.ModuleName });
                RefreshCampaigns(p);
            }
            return Json(new { success, campaign = data, newLevel = p.Level, newExp = p.Exp, newSoft = p.Soft, newHard = p.Hard });
        }
    }
}
