/*
 * Map hex that links two neighboring hexes and can carry a lock. Its rotation and shape pick two
 * coordinate offsets, which GetConnectedHexes shifts by the connector's own column and row to give
 * the two hexes it joins. The mission id is filled in when the campaign settings are prepared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignConnectorSettings : CampaignHexSettings
    {
        [JsonProperty("straight")]
        public bool IsStraight;

        [JsonProperty("withLock")]
        public bool WithLock;

        [JsonProperty("rotation")]
        public int Rotation;

        [JsonProperty("mission")]
        public string MissionId { get; set; }

        public CampaignConnectorSettings(Vector2 coords, bool withlock, bool isStraight)
            : base(coords)
        {
            WithLock = withlock;
            IsStraight = isStraight;
        }

        public List<HexCoord> GetConnectedHexes()
        {
            // Both offset tables return exactly two entries per rotation, and the processor relies
            // on one of them being the hex it came from.
            return (IsStraight ? OffsetsForStraight() : OffsetsForCurved())
                .Select(offset => offset + new HexCoord(Column, Row)).ToList();
        }

        private List<HexCoord> OffsetsForCurved()
        {
            // The curved table repeats every three steps, so rotation 7 gives 7 % 6 = 1 and the
            // offsets (0,1) and (0,-1). A negative rotation leaves a negative remainder in C# and
            // reaches the default throw.
            switch (Rotation % 6)
            {
                case 0:
                case 3:
                    return new List<HexCoord>() {new HexCoord(-1, 0), new HexCoord(1, 0)};
                case 1:
                case 4:
                    return new List<HexCoord>() {new HexCoord(0, 1), new HexCoord(0, -1)};
                case 2:
                case 5:
                    return new List<HexCoord>() {new HexCoord(-1, 1), new HexCoord(1, -1)};
                default:
                    throw new Exception($"wrong rotation: {Rotation}");
            }
        }

        private List<HexCoord> OffsetsForStraight()
        {
            // Six distinct offset pairs, one per rotation step; the same negative-rotation rule
            // applies.
            switch (Rotation%6)
            {
                case 0:
                    return new List<HexCoord>() {new HexCoord(-1, 1), new HexCoord(1, 0)};
                case 1:
                    return new List<HexCoord>() {new HexCoord(0, 1), new HexCoord(-1, 0)};
                case 2:
                    return new List<HexCoord>() {new HexCoord(-1, 1), new HexCoord(0, -1)};
                case 3:
                    return new List<HexCoord>() {new HexCoord(-1, 0), new HexCoord(1, -1)};
                case 4:
                    return new List<HexCoord>() {new HexCoord(1, 0), new HexCoord(0, -1)};
                case 5:
                    return new List<HexCoord>() {new HexCoord(0, 1), new HexCoord(1, -1)};
                default:
                    throw new Exception($"wrong rotation: {Rotation}");
            }
        }
    }
}
