// Stand-in for the game server (not available here): accounts, login, config, nickname, player values and cheats.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data.Purchases;
using Newtonsoft.Json.Linq;
using Server;
using Server.Request;
using Tracking;

namespace GameServer
{
    public partial class GameServer
    {
        private void AddAccountRoutes()
        {
            Route("CheckVersion", c => "ok");
            Route("UploadClientError", UploadClientError);
            Route("AuthenticationServer", Authenticate);
            Route("GetConfig", c => Json(new { hash = Rules.Hash, file = Rules.ConfigText ?? throw new ServerError(14, "no config"), sales = Rules.SalesText }));
            Route("VerifyNickname", VerifyNickname);
            Route("UploadAchievements", c =>
            {
                c.Player.Achievements = c["achievements"] ?? c.Player.Achievements;
                return "ok";
            });
            Route("SendConversionData", c =>
            {
                var data = Serializer.CustomSerializer.Deserialize<ConversionData>(c["data"] ?? "{}") ?? new ConversionData();
                c.Player.Conversion = Json(data);
                return c.Player.Conversion;
            });
            Route("GetPlayerValues", c => Json(new { l = c.Player.Level, e = c.Player.Exp, r = c.Player.Rating, c = Currency(c.Player) }));
            Route("Cheat", Cheat);
        }

        internal static object Currency(PlayerState p) => new { s = p.Soft, h = p.Hard, c = p.Chips, g = p.GoldChips };

        private string UploadClientError(Call c)
        {
            var line = DateTime.UtcNow.ToString("u") + " " + string.Join(" ", c.Form.Select(kv => kv.Key + "=" + kv.Value.Replace('\n', ' ')));
            File.AppendAllText(Path.Combine(StateFolder, "client-errors.log"), line + Environment.NewLine);
            return "ok";
        }

        private PlayerState NewPlayer(string deviceId, long now)
        {
            var p = new PlayerState
            {
                Id = (_state.NextPlayerId++).ToString(),
                DeviceId = deviceId,
                Soft = Rules.StartSoft,
                Hard = Rules.StartHard,
                CreationTime = now,
                LastLoginTime = now
            };
            _state.Players.Add(p);
            Refresh(p, now);
            return p;
        }

        private PlayerState Linked(string link) => link == null ? null : _state.Players.FirstOrDefault(p => p.Links.Contains(link));

        private static PlayerInfo Info(PlayerState p) => new PlayerInfo
        {
            PlayerId = long.Parse(p.Id),
            Nickname = p.Nickname,
            Level = p.Level,
            SoftCurrency = p.Soft,
            HardCurrency = p.Hard
        };

        private static void Link(PlayerState to, string link)
        {
            if (link == null)
            {
                return;
            }
            if (!to.Links.Contains(link))
            {
                to.Links.Add(link);
            }
        }

        private string Authenticate(Call c)
        {
            var now = c.Now;
            var byId = FindPlayer(c["playerId"]);
            var device = c["deviceId"];
            var primary = byId ?? (device == null ? null : _state.Players.FirstOrDefault(p => p.DeviceId == device));
            var gameLink = c["gameServiceType"] != null && c["gameServiceId"] != null ? c["gameServiceType"] + ":" + c["gameServiceId"] : null;
            var socialLink = c["socialType"] != null && c["socialToken"] != null ? c["socialType"] + ":" + SocialUser(c["socialToken"]) : null;
            var social = Linked(socialLink);
            var game = Linked(gameLink);
            var resolve = c.Int("conflictResolveCode");
            var first = social ?? primary;

            if (social != null && primary != null && social != primary)
            {
                if (resolve == AuthResult.ConflictNotResolved)
                {
                    return Conflict(social, primary, AuthResult.SocialAndPlayerIdConflict);
                }
                first = resolve == AuthResult.DeviceOrSocialResolveCode ? social : primary;
                Unlink(socialLink);
            }
            if (game != null && first != null && game != first)
            {
                if (resolve == AuthResult.ConflictNotResolved)
                {
                    var code = social != null ? AuthResult.SocialAndGameServiceConflict
                        : byId != null ? AuthResult.PlayerIdAndGameServiceConflict : AuthResult.DeviceAndGameServiceConflict;
                    return Conflict(first, game, code);
                }
                if (resolve == AuthResult.GameServiceAccountResolveCode)
                {
                    first = game;
                }
                Unlink(gameLink);
            }
            var player = first ?? game ?? NewPlayer(device, now);
            Link(player, socialLink);
            Link(player, gameLink);
            if (player.DeviceId == null)
            {
                player.DeviceId = device;
            }

            var sessionId = Guid.NewGuid().ToString("N");
            foreach (var old in _state.Sessions.Where(kv => kv.Value == player.Id).Select(kv => kv.Key).ToList())
            {
                _state.Sessions.Remove(old);
            }
            _state.Sessions[sessionId] = player.Id;
            var lastLogin = player.LastLoginTime;
            player.LastLoginTime = now;
            Refresh(player, now);
            CheckFreeOffers(player, now, lastLogin);
            UpdateOffers(player, now, null);

            var answer = new Dictionary<string, object>
            {
                ["authResult"] = new { state = AuthResult.State.Success, actionOnSuccessCode = AuthResult.OnSuccessInaction },
                ["id"] = player.Id,
                ["conversion"] = player.Conversion,
                ["sessionID"] = sessionId,
                // "" rather than null: BattleManager.VersusRoutine calls Nickname.Equals("default") in every battle,
                // the tutorial's first ones included, before the player has a name.
                ["nickname"] = player.Nickname ?? "",
                ["rating"] = player.Rating,
                ["serverTime"] = now,
                ["timeOfLastGainedFreeBundle"] = player.TimeOfLastGainedFreeBundle,
                ["rerollForAdCount"] = player.RerollForAdCount,
                ["rerollForAdCooldownEnd"] = player.RerollForAdCooldownEnd,
                ["purchaseCount"] = player.PurchaseCount,
                ["achievements"] = player.Achievements ?? "{}",
                ["softCurrency"] = player.Soft,
                ["hardCurrency"] = player.Hard,
                ["chips"] = player.Chips,
                ["goldChips"] = player.GoldChips,
                ["level"] = player.Level,
                ["exp"] = player.Exp,
                ["timeOfNextRewardForFriends"] = player.TimeOfNextRewardForFriends,
                ["lastLoginTime"] = lastLogin,
                ["creationTime"] = player.CreationTime,
                ["ffaCD"] = Math.Max(0, player.FfaReady - now),
                ["moneySpent"] = player.MoneySpent,
                ["techList"] = Json(player.Tech),
                ["retentionBattles"] = JArray.FromObject(player.RetentionBattles),
                ["ffaShips"] = Json(player.FfaShips),
                ["specialOfferDataResponses"] = Json(OfferResponses(player, now)),
                ["purchasesData"] = Json(player.Purchases),
                ["freeOffersData"] = Json(player.FreeOffers),
                ["referredShips"] = Json(player.Referred),
                ["modulesData"] = Json(player.Modules),
                ["boostersData"] = Json(player.Boosters),
                ["galaxyExploration"] = Json(Galaxy(player, now)),
                ["campaigns"] = Json(new { campaigns = player.Campaigns }),
                ["shipTrialData"] = Json(Trials(player, now)),
                ["dailyQuest"] = Json(Daily(player, now)),
                ["classBattleData"] = Json(ClassData(player, now)),
                ["exchangeData"] = Json(Exchange(player, now)),
                ["adData"] = Json(new { nrt = player.AdNextReset }),
                ["shipSchemes"] = Json(player.Schemes),
                ["tutorialData"] = Json(player.Tutorials)
            };
            // Battles fought against this player while away are told once.
            player.RetentionBattles.Clear();
            return Json(answer);
        }

        private void Unlink(string link)
        {
            foreach (var p in _state.Players)
            {
                p.Links.Remove(link);
            }
        }

        private static string Conflict(PlayerState firstMatch, PlayerState conflict, int code) => Json(new
        {
            authResult = new AuthResult
            {
                AuthState = AuthResult.State.Conflict,
                FirstMatchPlayer = Info(firstMatch),
                ConflictPlayer = Info(conflict),
                ConflictCode = code
            }
        });

        private string VerifyNickname(Call c)
        {
            var name = (c["nickname"] ?? "").Trim();
            // The client's own limits (NicknamePrompt: 3..16 characters, no spaces) and its NickFilter black list.
            if (name.Length < 3 || name.Length > 16 || name.Contains(' ')
                || Rules.BlackList.Any(word => name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return "10";
            }
            if (Others(c.Player).Any(p => string.Equals(p.Nickname, name, StringComparison.OrdinalIgnoreCase)))
            {
                return Taken.ToString();
            }
            c.Player.Nickname = name;
            foreach (var s in c.Player.Slots.Where(s => s.Data != null))
            {
                s.Data.playerName = name;
            }
            return "true";
        }

        // Brings the time-driven parts of a player's state up to date.
        private void Refresh(PlayerState p, long now)
        {
            var config = Rules.Config;
            if (config == null)
            {
                return;
            }
            while (p.Slots.Count < Math.Min(Rules.Slots, config.freeSlots))
            {
                p.Slots.Add(new SlotState());
            }
            foreach (var s in p.Slots)
            {
                if (s.RepairEnd > 0 && now >= s.RepairEnd)
                {
                    s.RepairEnd = 0;
                    s.Durability = Rules.Bp(Rules.MainBlueprint(s))?.d ?? 0;
                }
            }
            // The client's clock (PlayerData.ServerTime drops the fractions of this time and of its own uptime)
            // runs up to a second ahead, and its monitors ask at the reset by that clock.
            var day = now + 1;
            if (day >= p.DailyReset)
            {
                p.DailyWasReset = p.DailyReset > 0;
                p.DailyReset = Rules.NextDay(day);
                p.DailyClaimed.Clear();
            }
            if (day >= p.ClassReset)
            {
                p.ClassReset = Rules.NextDay(day);
                p.ClassBattles.Clear();
            }
            if (day >= p.ExchangeReset)
            {
                p.ExchangeReset = Rules.NextDay(day);
                p.ExchangeBought.Clear();
            }
            RefreshCampaigns(p);
            RefreshEnergy(p, now);
            RefreshTrials(p, now);
        }

        private string Cheat(Call c)
        {
            var p = c.Player;
            var value = c.Int("value");
            var id = c["id"] ?? "";
            switch ((CheatType)c.Int("type", -1))
            {
                case CheatType.Soft: p.Soft = Math.Max(0, p.Soft + value); break;
                case CheatType.Hard: p.Hard = Math.Max(0, p.Hard + value); break;
                case CheatType.Chips: p.Chips = Math.Max(0, p.Chips + value); break;
                case CheatType.GoldChips: p.GoldChips = Math.Max(0, p.GoldChips + value); break;
                case CheatType.Rating: p.Rating = Math.Max(0, p.Rating + value); break;
                case CheatType.Level: p.Level = Math.Max(1, Math.Min(Rules.MaxLevel, p.Level + value)); break;
                case CheatType.Experience: Rules.AddExp(p, value); break;
                case CheatType.Schemes: Rules.AddSchemes(p, id, value); break;
                case CheatType.AddBooster: Rules.AddBooster(p, id, value); break;
                case CheatType.ResetSchemeData: p.Schemes = new ShipSchemesData(); break;
                case CheatType.ResetDailyQuest: p.DailyReset = c.Now; break; // due now: the day starts afresh, local progress too
                case CheatType.ResetFFATimer: p.FfaReady = 0; break;
                case CheatType.ResetCampaigns: p.Campaigns.Clear(); break;
                case CheatType.FreeCampaigns: FreeCampaigns(p); break;
                case CheatType.ResetExchange: p.ExchangeReset = 0; break;
                case CheatType.UpgradeModule: Rules.ModuleData(p, id).Level += Math.Max(1, value); break;
                case CheatType.UpgradeModuleParameters: MaxParameters(p, id); break;
                case CheatType.ResetShipTrials: p.Trials.Clear(); break;
                case CheatType.ResetClassBattles: p.ClassReset = 0; break;
                case CheatType.ResetTech: p.Tech.Clear(); break;
                case CheatType.ResetModules: p.Modules = new Data.Modules.ModulesData(); break;
                case CheatType.ResetTutorials: p.Tutorials = new Data.TutorialData(); break;
                case CheatType.ResetRewarded: p.AdNextReset = 0; p.AdCount = 0; break;
                default: throw Reject("unknown cheat " + c["type"]);
            }
            Refresh(p, c.Now);
            return "ok";
        }
    }
}
