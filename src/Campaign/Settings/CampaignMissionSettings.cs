/*
 * Mission hex on the campaign map, holding an enemy data reference, a recommended level and the
 * dialogue phrases shown on the mission screen; the phrase list starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignMissionSettings : CampaignHexSettings
    {
        [JsonProperty("enemyData")]
        public string EnemyData;

        [JsonProperty("recommendedLevel")]
        public int RecommendedLevel;

        [JsonProperty("phrases")]
        public List<PhraseSettings> Phrases = new List<PhraseSettings>();

        public CampaignMissionSettings(string id, Vector2 coords)
            : base(coords) { Id = id; }
    }
}
