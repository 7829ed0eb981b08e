/*
 * Server response with the next reset time and, for each ship class, how many free and paid class
 * battles the player has played.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Server.Response;
using UnityEngine;

namespace Data.Matchmaking
{
    public class ClassBattleData : IResponse
    {
        [JsonProperty("r")]
        public long NextResetTime { get; private set; }

        [JsonProperty("c")]
        public HashSet<CategoryData> Categories { get; private set; }
    }

    public class CategoryData
    {
        /// <summary>
        /// Kept as a raw int for JSON; Category casts it to and from ShipClass.
        /// </summary>
        [JsonProperty("c")]
        private int _category;

        [JsonIgnore]
        public ShipClass Category
        {
            get => (ShipClass)_category;
            set => _category = (int)value;
        }

        [JsonProperty("f")]
        public int FreeBattlesPlayed { get; private set; }

        [JsonProperty("p")]
        public int PaidBattlesPlayed { get; private set; }
    }
}
