// Stand-in for the game server (not available here): the config the client also has, and the rules that read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Campaign.Settings;
using Data;
using Data.Modules;
using GalaxyExploration;
using GameResources;
using Lottery;
using Serializer;

namespace GameServer
{
    public class Rules
    {
        public const string ConfigFile = "newModuleConfig-2-0.json";
        public const string CampaignFile = "campaignConfig.json";
        public const string LootFile = "newLootTablesConfig-2-0.json";
        public const string SalesFile = "salesConfig.json";
        public const string NickFilterFile = "NickFilter.json";
        // A new account's balances (the config has no starting values).
        public const int StartSoft = 5000;
        public const int StartHard = 50;
        public const int Slots = 10;
        public const int BuildsPerSlot = 3;

        private readonly string _folder;
        private readonly Dictionary<string, DateTime> _loaded = new Dictionary<string, DateTime>();

        public Rules(string folder)
        {
            _folder = folder;
            Refresh();
        }

        public ConfigData Config { get; private set; }
        public string ConfigText { get; private set; }
        public string Hash { get; private set; } = "missing";
        public string SalesText { get; set; } // the sales file, or what a test sets in its place
        public List<CampaignSettings> Campaigns { get; private set; } = new List<CampaignSettings>();
        public LootTableConfig Loot { get; private set; } = new LootTableConfig();
        public List<string> EnemyShips { get; private set; } = new List<string>();
        public List<string> BlackList { get; private set; } = new List<string>();

        // Rereads a file when it changed on disk (the config is written by hand while the server runs).
        public void Refresh()
        {
            if (Changed(ConfigFile, out var text))
            {
                ConfigText = text;
                Config = text == null ? null : CustomSerializer.Deserialize<ConfigData>(text);
                Settings = ClientSettings(Config);
                Hash = text == null ? "missing" : Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
            }
            if (Changed(CampaignFile, out text))
            {
                Campaigns = (text == null ? null : CustomSerializer.Deserialize<List<CampaignSettings>>(text)) ?? new List<CampaignSettings>();
                // Links each reward and connector to its mission, as the real server's loading does.
                Campaigns.ForEach(campaign => new CampaignSettingsProcessor(campaign).PrepareForServer());
            }
            if (Changed(SalesFile, out text))
            {
                SalesText = text;
            }
            if (Changed(LootFile, out text))
            {
                Loot = (text == null ? null : CustomSerializer.Deserialize<LootTableConfig>(text)) ?? new LootTableConfig();
            }
            if (Changed(NickFilterFile, out text))
            {
                var filter = text == null ? null : CustomSerializer.Deserialize<Dictionary<string, List<string>>>(text);
                BlackList = filter != null && filter.TryGetValue("BlackList", out var words) ? words.Where(w => !string.IsNullOrEmpty(w)).ToList() : new List<string>();
            }
            var enemies = Path.Combine(_folder, "EnemyShips");
            if (Changed("EnemyShips", out _))
            {
                EnemyShips = Directory.Exists(enemies)
                    ? Directory.GetFiles(enemies, "*.json").OrderBy(f => f).Select(File.ReadAllText).ToList()
                    : new List<string>();
            }
        }

        private bool Changed(string name, out string text)
        {
            var path = Path.Combine(_folder, name);
            var time = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : Directory.Exists(path) ? Directory.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            text = null;
            if (_loaded.TryGetValue(name, out var last) && last == time)
            {
                return false;
            }
            _loaded[name] = time;
            text = File.Exists(path) ? File.ReadAllText(path) : null;
            return true;
        }

        public ConfigData C => Config ?? throw new ServerError(14, "no config in " + _folder);

        // The client's Settings filled from the same config, for the project's own rules that read them.
        public Settings Settings { get; private set; }

        private static Settings ClientSettings(ConfigData config)
        {
            var settings = new Settings { DailyQuests = config?.DailyQuests };
            typeof(Settings).GetField("_galaxyExploration", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(settings, new GalaxyExplorationAsset { Value = config?.GalaxyExploration ?? new GalaxyExplorationSettings() });
            return settings;
        }

        public ShipGridData Bp(string name)
        {
            if (string.IsNullOrEmpty(name) || C.blueprints == null)
            {
                return null;
            }
            return C.blueprints.TryGetValue(name, out var bp) ? bp : C.blueprints.Values.FirstOrDefault(b => b.name == name);
        }

        public ShipGridData NeedBp(string name) => Bp(name) ?? throw GameServer.Reject("unknown blueprint " + name);

        public ModuleSettings Module(string id)
        {
            if (id == null || C.modules == null || !C.modules.TryGetValue(id, out var module))
            {
                throw GameServer.Reject("unknown module " + id);
            }
            return module;
        }

        public int OpenSlots(PlayerState p) => p.Slots.Count;

        // Pays a soft price; a shortfall is covered with hard at the exchange rate, as the client offers (ExchangeService).
        public void PaySoft(PlayerState p, long cost)
        {
            if (cost <= 0)
            {
                return;
            }
            if (p.Soft >= cost)
            {
                p.Soft -= (int)cost;
                return;
            }
            var ratio = C.ExchangeSettings?.Packs?.FirstOrDefault(x => x.RatioProvider);
            if (ratio == null || ratio.Value <= 0)
            {
                throw GameServer.Reject("not enough soft");
            }
            var hard = Math.Max(1, (cost - p.Soft) * ratio.Price / ratio.Value);
            if (p.Hard < hard)
            {
                throw GameServer.Reject("not enough soft and hard");
            }
            p.Soft = 0;
            p.Hard -= (int)hard;
        }

        public void Pay(PlayerState p, long soft, long hard, long chips = 0, long goldChips = 0)
        {
            if (p.Hard < hard || p.Chips < chips || p.GoldChips < goldChips || p.Soft < soft)
            {
                throw GameServer.Reject("not enough currency");
            }
            p.Soft -= (int)soft;
            p.Hard -= (int)hard;
            p.Chips -= (int)chips;
            p.GoldChips -= (int)goldChips;
        }

        public long HardToSoft(long hard)
        {
            var ratio = C.ExchangeSettings?.Packs?.FirstOrDefault(x => x.RatioProvider);
            return ratio == null || ratio.Price <= 0 ? hard : Math.Max(1, hard * ratio.Value / ratio.Price);
        }

        public int MaxLevel => (C.levelLimits?.Count ?? 0) + 1;

        // Experience counts within the level; levelLimits[0] is the requirement for level 2 (Settings.GetXPRequirementForLevel).
        public void AddExp(PlayerState p, long xp)
        {
            p.Exp += Math.Max(0, xp);
            var limits = C.levelLimits;
            while (limits != null && limits.Count > 0)
            {
                var need = limits[Math.Min(p.Level - 1, limits.Count - 1)];
                if (need <= 0 || p.Exp < need)
                {
                    break;
                }
                p.Exp -= need;
                p.Level++;
            }
        }

        public SlotData NewShip(string blueprint, string playerName)
        {
            var bp = NeedBp(blueprint);
            var builds = new List<ShipBuildData>();
            for (int i = 0; i < BuildsPerSlot; i++)
            {
                var build = new ShipBuildData { Main = new ShipData(bp.name ?? blueprint) };
                if (bp.ssc > 0 && !string.IsNullOrEmpty(bp.sname))
                {
                    build.Supports = Enumerable.Range(0, bp.ssc).Select(_ => new ShipData(bp.sname)).ToList();
                }
                builds.Add(build);
            }
            return new SlotData { Builds = builds, BuildIndex = 0, playerName = playerName };
        }

        public void PlaceShip(PlayerState p, int slot, string blueprint)
        {
            if (slot < 0 || slot >= p.Slots.Count)
            {
                slot = p.Slots.FindIndex(s => s.Data == null);
            }
            if (slot < 0)
            {
                throw GameServer.Reject("no open slot for " + blueprint);
            }
            var s = p.Slots[slot];
            s.Data = NewShip(blueprint, p.Nickname);
            s.Durability = NeedBp(blueprint).d;
            s.RepairEnd = 0;
            s.BattleReady = false;
            s.WinStreak = 0;
            s.TrialId = null;
            s.BeforeTrial = null;
        }

        public SlotState Slot(PlayerState p, int slot)
        {
            if (slot < 0 || slot >= p.Slots.Count)
            {
                throw GameServer.Reject("slot " + slot + " is locked");
            }
            return p.Slots[slot];
        }

        public SlotState ShipSlot(PlayerState p, int slot)
        {
            var s = Slot(p, slot);
            if (s.Data?.CurrentBuildData?.Main == null)
            {
                throw GameServer.Reject("slot " + slot + " is empty");
            }
            return s;
        }

        public static string MainBlueprint(SlotState s) => s?.Data?.CurrentBuildData?.Main?.Blueprint;

        public void AddTech(PlayerState p, IEnumerable<string> modules)
        {
            foreach (var m in modules ?? Enumerable.Empty<string>())
            {
                if (!string.IsNullOrEmpty(m) && !p.Tech.Contains(m))
                {
                    p.Tech.Add(m);
                }
            }
        }

        public void AddBooster(PlayerState p, string id, int count)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            var booster = p.Boosters.Boosters.FirstOrDefault(b => b.Id == id);
            if (booster == null)
            {
                booster = new Data.Boosters.BoosterData { Id = id, Enabled = "true" };
                p.Boosters.Boosters.Add(booster);
            }
            booster.Count = Math.Max(0, booster.Count + count);
        }

        public void AddSchemes(PlayerState p, string ship, int count)
        {
            var scheme = p.Schemes.Schemes.FirstOrDefault(s => s.Id == ship);
            if (scheme == null)
            {
                scheme = new SchemeData { Id = ship };
                p.Schemes.Schemes.Add(scheme);
            }
            scheme.Count = Math.Max(0, scheme.Count + count);
        }

        public ModuleData ModuleData(PlayerState p, string id)
        {
            var data = p.Modules.Modules.FirstOrDefault(m => m.ModuleId == id);
            if (data == null)
            {
                data = new ModuleData { ModuleId = id, Level = 1 };
                p.Modules.Modules.Add(data);
            }
            return data;
        }

        // Draws a loot table (LootTableConfig): each group fires with its probability, then picks weighted rows.
        public List<GameResource> Roll(string tableId, Random random)
        {
            var result = new List<GameResource>();
            var table = Loot.LootTables.FirstOrDefault(t => t.Id == tableId);
            if (table == null)
            {
                return result;
            }
            foreach (var group in table.Groups)
            {
                if (random.NextDouble() >= Chance(group.Probability) || group.Rows.Count == 0)
                {
                    continue;
                }
                var rows = group.Rows.ToList();
                for (int i = 0; i < Math.Max(1, group.Iterations) && rows.Count > 0; i++)
                {
                    var total = rows.Sum(r => Math.Max(0f, r.Probability));
                    var pick = random.NextDouble() * total;
                    var row = rows.Last();
                    foreach (var r in rows)
                    {
                        pick -= Math.Max(0f, r.Probability);
                        if (pick < 0)
                        {
                            row = r;
                            break;
                        }
                    }
                    result.Add(new GameResource { GameResourceType = row.GameResourceType, ItemId = row.ItemId, Count = Count(row.Count, random) });
                    if (group.UniqueSelection)
                    {
                        rows.Remove(row);
                    }
                }
            }
            return result;
        }

        public static double Chance(float value) => value > 1 ? value / 100.0 : value;

        public static int Count(CountRange range, Random random) => range.Max > range.Min ? random.Next(range.Min, range.Max + 1) : Math.Max(range.Min, range.Max);

        // Stand-in setting: the length of the server's day in seconds (days start at 00:00 UTC), after which the
        // daily quests, the exchange limits and the free class battles start afresh; a test, or
        // GAME_SERVER_DAY_SECONDS for a run, may shorten it.
        public static long DaySeconds { get; set; } = DefaultDaySeconds;

        public static long DefaultDaySeconds => long.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_DAY_SECONDS"), out var day) && day > 0 ? day : 86400;

        public static long NextDay(long now) => (now / DaySeconds + 1) * DaySeconds;

        public static long NextWeek(long now)
        {
            var day = DateTimeOffset.FromUnixTimeSeconds(now).UtcDateTime.Date;
            var monday = day.AddDays(((int)DayOfWeek.Monday - (int)day.DayOfWeek + 7) % 7);
            if (monday <= day)
            {
                monday = monday.AddDays(7);
            }
            return new DateTimeOffset(monday, TimeSpan.Zero).ToUnixTimeSeconds();
        }
    }
}
