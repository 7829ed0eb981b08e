/*
 * Server settings for each free offer: its level window, login delay, rewards and push text, with
 * a lookup of one offer by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Data.FreeOffers
{
    [Serializable]
    public class FreeOfferSettings
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("premium")]
        public bool Premium;

        [JsonProperty("showButtonLevel")]
        public int ShowButtonLevel;
        
        [JsonProperty("playerMinLevel")]
        public int PlayerMinLevel;

        [JsonProperty("playerMaxLevel")]
        public int PlayerMaxLevel;

        [JsonProperty("lastLoginDelay")]
        public int LastLoginDelay;

        [JsonProperty("moduleIds")]
        public List<string> ModuleIds = new List<string>();

        [JsonProperty("shipId")]
        public string ShipId;

        [JsonProperty("chest")]
        public SpecialOffer.ChestSettings Chest;
        
        [JsonProperty("pushText")]
        public string PushText;

        [JsonIgnore]
        public bool ShipExists => ShipId != "";

        /// <summary>
        /// True as soon as one module id is listed.
        /// </summary>
        [JsonIgnore]
        public bool ModulesExists => ModuleIds.Count > 0;

        /// <summary>
        /// A chest counts only when it is present and its Duration is positive, so a zero-duration
        /// chest is treated as no chest.
        /// </summary>
        [JsonIgnore]
        public bool ChestExists => Chest != null && Chest.Duration > 0;
    }

    [Serializable]
    public class FreeOffersSettings
    {
        /// <summary>
        /// Returns the first offer whose Id equals id, or null when none does; a duplicate id after
        /// the first is never returned.
        /// </summary>
        public FreeOfferSettings GetStarterPack(string id)
        {
            return FreeOffers.FirstOrDefault(x => x.Id == id);
        }

        [JsonProperty("freeOffers")]
        public List<FreeOfferSettings> FreeOffers = new List<FreeOfferSettings>();
    }
}
