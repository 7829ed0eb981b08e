/*
 * Copies player resources out of a server key-value map into the injected PlayerData. Each Fetch
 * method looks up one fixed key and, only when that key is present, converts the string value and
 * assigns the matching PlayerData member, so a missing key leaves that member as it was. Numeric
 * values go through Convert, so a non-numeric string throws FormatException. Boosters, galaxy
 * exploration and ship schemes arrive as JSON strings and are run through CustomSerializer.
 * FetchLootTableResult applies every fetch except level in one call, so a partial map updates only
 * what it contains.
 */
using System;
using System.Collections.Generic;
using Data.Boosters;
using Data.Fetchers;
using GalaxyExploration;
using Serializer;
using UnityEngine;
using Zenject;

namespace Data.Fetchers
{
    public class GameResourceFetcher
    {
        /// <summary>
        /// Filled by Zenject, so the fetch methods must run only after injection.
        /// </summary>
        [Inject] 
        private readonly PlayerData _playerData;

        private const string CreditsKey = "softCurrency";
        private const string CelestiumKey = "hardCurrency";
        private const string ExperienceKey = "exp";
        private const string LevelKey = "level";
        private const string ChipsKey = "chips";
        private const string GoldChipsKey = "goldChips";
        private const string BoosterInfoKey = "boostersData";
        private const string GalaxyExplorationKey = "galaxyExploration";
        private const string ShipSchemeKey = "shipSchemes";

        public void FetchCredits(Dictionary<string, object> dataMap)
        {
            if (dataMap.TryGetValue(CreditsKey, out string value))
            {
                _playerData.SoftCurrency = Convert.ToInt32(value);
            }
        }

        public void FetchCelestium(Dictionary<string, object> dataMap)
        {
            if (dataMap.TryGetValue(CelestiumKey, out string value))
            {
                _playerData.HardCurrency = Convert.ToInt32(value);
            }
        }

        public void FetchExperience(Dictionary<string, object> dataMap)
        {
            if (dataMap.TryGetValue(ExperienceKey, out string value))
            {
                // Read as a 64-bit value, unlike the other numeric resources.
                _playerData.PlayerExperience = Convert.ToInt64(value);
            }
        }

        public void FetchLevel(Dictionary<string, object> dataMap, bool silently = false)
        {
            // An absent key returns before any conversion, so the level is left untouched.
            if (!dataMap.TryGetValue(LevelKey, out string value))
            {
                return;
            }
            
            var level = Convert.ToInt32(value);
            // The silent path sets the level through SetLevelSilently instead of the PlayerLevel
            // setter, and both paths get the same converted value.
            if (silently)
            {
                _playerData.SetLevelSilently(level);
                return;
            }
            _playerData.PlayerLevel = level;
        }

        public void FetchChips(Dictionary<string, object> dataMap)
        {
            if (dataMap.TryGetValue(ChipsKey, out string value))
            {
                _playerData.Chips = Convert.ToInt32(value);
            }
        }

        public void FetchGoldChips(Dictionary<string, object> dataMap)
        {
            if (dataMap.TryGetValue(GoldChipsKey, out string value))
            {
                _playerData.GoldChips = Convert.ToInt32(value);
            }
        }

        public void FetchBoosterInfo(Dictionary<string, object> dataMap)
        {
            if (dataMap.TryGetValue(BoosterInfoKey, out string value))
            {
                // Replaces the whole Boosters object with the deserialized one rather than merging
                // entries.
                _playerData.Boosters = CustomSerializer.Deserialize<BoostersData>(value);
            }
        }

        public void FetchGalacticCoordinatesInfo(Dictionary<string, object> dataMap)
        {
            if (dataMap.TryGetValue(GalaxyExplorationKey, out string value))
            {
                _playerData.GalaxyExplorationData = CustomSerializer.Deserialize<GalaxyExplorationData>(value);
            }
        }

        public void FetchShipSchemes(Dictionary<string, object> dataMap)
        {
            if (dataMap.TryGetValue(ShipSchemeKey, out string value))
            {
                _playerData.ShipSchemes = CustomSerializer.Deserialize<ShipSchemesData>(value);
            }
        }

        /// <summary>
        /// Runs the eight fetches one after another on the same map. Level is not read here, so a
        /// caller that needs it calls FetchLevel separately.
        /// </summary>
        public void FetchLootTableResult(Dictionary<string, object> dataMap)
        {
            FetchCredits(dataMap);
            FetchCelestium(dataMap);
            FetchChips(dataMap);
            FetchGoldChips(dataMap);
            FetchExperience(dataMap);
            FetchBoosterInfo(dataMap);
            FetchGalacticCoordinatesInfo(dataMap);
            FetchShipSchemes(dataMap);
        }
    }
}
