// Stand-in for the game server (not available here): galaxy exploration (coordinates, slots, scanner energy, scans).
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using GalaxyExploration;
using GameResources;

namespace GameServer
{
    public partial class GameServer
    {
        private void AddGalaxyRoutes()
        {
            Route("UpdateScannerEnergy", c => Json(Galaxy(c.Player, c.Now)));
            Route("RemovePendingGalaxyCoordinates", c =>
            {
                c.Player.Coordinates.RemoveAll(x => x.Id == c.Long("coordinatesId", -1) && x.State != GalaxyCoordinatesState.Normal);
                return Json(Galaxy(c.Player, c.Now));
            });
            Route("RestoreScannerEnergy", c =>
            {
                var p = c.Player;
                Rules.Pay(p, 0, RestorePrice(p, c.Now));
                p.Energy = GalaxySettings.ScannerEnergyMaxCount;
                p.EnergyTime = c.Now;
                return Json(new { d = Galaxy(p, c.Now), c = Currency(p) });
            });
            Route("BuySlotAndKeepCoordinates", BuyGalaxySlot);
            Route("ScanGalacticCoordinates", Scan);
            Route("CheatAddGalacticCoordinates", c =>
            {
                AddCoordinates(c.Player, c.Str("coordinatesId"));
                return Json(Galaxy(c.Player, c.Now));
            });
        }

        private GalaxyExplorationSettings GalaxySettings => Rules.C.GalaxyExploration ?? new GalaxyExplorationSettings();

        // {ps, c:[{id,sid,s}], se, rt}; rt is the time of the next energy unit while the scanner is not full.
        internal object Galaxy(PlayerState p, long now)
        {
            RefreshEnergy(p, now);
            var settings = GalaxySettings;
            return new
            {
                ps = p.GalaxySlots,
                c = p.Coordinates.Select(x => new { id = x.Id, sid = x.SettingsId, s = x.State }).ToList(),
                se = p.Energy,
                rt = p.Energy < settings.ScannerEnergyMaxCount && settings.EnergyUnitRestoreTime > 0 ? p.EnergyTime + settings.EnergyUnitRestoreTime : 0
            };
        }

        private void RefreshEnergy(PlayerState p, long now)
        {
            var settings = Rules.Config?.GalaxyExploration;
            if (settings == null)
            {
                return;
            }
            if (p.Energy < 0)
            {
                p.Energy = settings.ScannerEnergyMaxCount;
                p.EnergyTime = now;
            }
            while (p.Energy < settings.ScannerEnergyMaxCount && settings.EnergyUnitRestoreTime > 0 && now >= p.EnergyTime + settings.EnergyUnitRestoreTime)
            {
                p.Energy++;
                p.EnergyTime += settings.EnergyUnitRestoreTime;
            }
            if (p.Energy >= settings.ScannerEnergyMaxCount)
            {
                p.EnergyTime = now;
            }
        }

        private int RestorePrice(PlayerState p, long now)
        {
            RefreshEnergy(p, now);
            return Math.Max(0, GalaxySettings.ScannerEnergyMaxCount - p.Energy) * GalaxySettings.ScannerEnergyUnitCostInCelestium;
        }

        // The price of the n-th paid slot, by the client's GalaxyExplorationService.CalculateSlotCost.
        private (long soft, long hard) SlotPrice(int number)
        {
            var player = new PlayerData { GalaxyExplorationData = Serializer.CustomSerializer.Deserialize<GalaxyExplorationData>("{\"ps\":" + (number - 1) + "}") };
            var price = new GalaxyExplorationService(player, Rules.Settings, null, null).CalculateSlotCost();
            return (price.Soft, price.Hard);
        }

        private void AddCoordinates(PlayerState p, string settingsId)
        {
            if (GalaxySettings.Coordinates.All(x => x.Id != settingsId))
            {
                throw Reject("unknown coordinates " + settingsId);
            }
            var held = p.Coordinates.Count(x => x.State != GalaxyCoordinatesState.Pending);
            var state = held < GalaxySettings.FreeSlotsCount + p.GalaxySlots ? GalaxyCoordinatesState.Normal : GalaxyCoordinatesState.Pending;
            p.Coordinates.Add(new CoordinatesState { Id = p.NextCoordinatesId++, SettingsId = settingsId, State = state });
        }

        private string BuyGalaxySlot(Call c)
        {
            var p = c.Player;
            if (p.GalaxySlots >= GalaxySettings.PaidSlotsCount)
            {
                throw Reject("no galaxy slots left to buy");
            }
            var price = SlotPrice(p.GalaxySlots + 1);
            Rules.Pay(p, price.soft, price.hard);
            p.GalaxySlots++;
            var keep = p.Coordinates.FirstOrDefault(x => x.Id == c.Long("coordinatesId", -1) && x.State != GalaxyCoordinatesState.Normal);
            if (keep != null)
            {
                keep.State = GalaxyCoordinatesState.Normal;
            }
            return Json(new { d = Galaxy(p, c.Now), c = Currency(p) });
        }

        private string Scan(Call c)
        {
            var p = c.Player;
            // Any held coordinates, pending ones too (the pending popup's "scan now"): the client asks only for energy.
            var coordinates = p.Coordinates.FirstOrDefault(x => x.Id == c.Long("coordinatesId", -1)) ?? throw Reject("no such coordinates to scan");
            var settings = GalaxySettings.GetCoordinatesSettings(coordinates.SettingsId);
            RefreshEnergy(p, c.Now);
            if (p.Energy < settings.ScanningCost)
            {
                throw Reject("not enough scanner energy");
            }
            if (p.Energy >= GalaxySettings.ScannerEnergyMaxCount)
            {
                p.EnergyTime = c.Now;
            }
            p.Energy -= settings.ScanningCost;
            p.Coordinates.Remove(coordinates);
            var granted = Rules.Loot.LootTables.Any(t => t.Id == settings.LootTableId) ? Rules.Roll(settings.LootTableId, _random) : Expected(settings);
            Grant(p, granted, c.Now);
            var answer = LootAnswer(p, c.Now, granted);
            answer["grantedResources"] = Json(granted);
            return Json(answer);
        }

        // Without a loot table, the coordinates' own list: guaranteed groups always, possible ones half the time.
        private List<GameResource> Expected(GalacticCoordinatesSettings settings)
        {
            var result = new List<GameResource>();
            foreach (var group in settings.ExpectedGameResources)
            {
                if (group.Resources.Count == 0 || (group.Type == ExpectedType.Possible && _random.Next(2) == 0))
                {
                    continue;
                }
                var picked = group.OneOf ? new List<GameResourceRange> { group.Resources[_random.Next(group.Resources.Count)] } : group.Resources;
                result.AddRange(picked.Select(r => new GameResource { GameResourceType = r.GameResourceType, ItemId = r.ItemId, Count = Rules.Count(r.Range, _random) }));
            }
            return result;
        }
    }
}
