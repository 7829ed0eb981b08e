/*
 * Configuration for class battles: level gates, the free battle allowance and costs for each
 * class, and matchmaking filters. Each filter is an int or float range that carries its own Active
 * flag from MatchmakingFilter. Field initializers act as defaults, and Newtonsoft overwrites them
 * only when the JSON contains the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Matchmaking;
using Newtonsoft.Json;
using UnityEngine;

namespace Data.Matchmaking
{
    [Serializable]
    public class CategorySettings
    {
        [JsonProperty("c")]
        public int Category;

        [JsonProperty("free")]
        public int FreeBattles;

        [JsonProperty("soft")]
        public int CostInCredits;

        [JsonProperty("chip")]
        public int Chips;
    }

    [Serializable]
    public class ClassBattlesSettings
    {
        /// <summary>
        /// The defaults of 10 and 15 apply when the JSON omits these keys.
        /// </summary>
        [JsonProperty("previewLevel")]
        public int PreviewLevel = 10;

        [JsonProperty("requiredLevel")]
        public int RequiredLevel = 15;

        [JsonProperty("matchmaking")]
        public MatchmakingSettings MatchmakingSettings;

        [JsonProperty("categories")]
        public List<CategorySettings> Categories = new List<CategorySettings>();

        [JsonProperty("levelLimits")]
        public List<LimitationData> LevelLimits = new List<LimitationData>();

        public CategorySettings GetCategorySettings(int category)
        {
            // Returns the first category whose number matches, or null when the class has no
            // settings.
            return Categories.FirstOrDefault(x => x.Category == category);
        }

        /// <summary>
        /// Same lookup for a ShipClass, compared through its integer value.
        /// </summary>
        public CategorySettings GetCategorySettings(ShipClass category)
        {
            return Categories.FirstOrDefault(x => x.Category == (int)category);
        }
    }

    [Serializable]
    public class MatchmakingSettings
    {
        /// <summary>
        /// Only LvlOffset and ShipWinRate have defaults, -2..2 and 0..1. The other ranges stay null
        /// unless the JSON supplies them.
        /// </summary>
        [JsonProperty("lvlOffset")]
        public IntRange LvlOffset = new IntRange { Min = -2, Max = 2 };

        [JsonProperty("ratingOffset")]
        public IntRange RatingOffset;

        [JsonProperty("shipBattles")]
        public IntRange ShipBattles;

        [JsonProperty("shipWinRate")]
        public FloatRange ShipWinRate = new FloatRange { Min = 0f, Max = 1f };

        [JsonProperty("shipWinStreak")]
        public IntRange ShipWinStreak;

        [JsonProperty("categories")]
        public List<ShipClass> Categories = new List<ShipClass>();
    }

    /// <summary>
    /// Base for the range filters; Active is serialized under the same key in both IntRange and
    /// FloatRange.
    /// </summary>
    public abstract class MatchmakingFilter
    {
        [JsonProperty("active")]
        public bool Active;
    }

    [Serializable]
    public class IntRange : MatchmakingFilter
    {
        [JsonProperty("min")]
        public int Min;

        [JsonProperty("max")]
        public int Max;
    }

    [Serializable]
    public class FloatRange : MatchmakingFilter
    {
        [JsonProperty("min")]
        public float Min;

        [JsonProperty("max")]
        public float Max;
    }
}
