/*
 * Common base for campaign map hexes, holding an id, an icon and an integer grid position, with
 * GetCoord building the HexCoord.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignHexSettings
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("iconId")]
        public string IconId;

        [JsonProperty("column")]
        public int Column;

        [JsonProperty("row")]
        public int Row;

        protected CampaignHexSettings(Vector2 coords)
        {
            // Casting truncates toward zero, so (2.7, -1.6) becomes column 2, row -1.
            Column = (int) coords.x;
            Row = (int) coords.y;
        }

        public HexCoord GetCoord()
        {
            return new HexCoord(Column, Row);
        }
    }
}
