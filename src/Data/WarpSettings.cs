/*
 * Warp tuning: a min/max distance coefficient pair and left/right circle limits. Range bounds the
 * limits to 0–180 only in the inspector, not in JSON.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    [System.Serializable]
    public class WarpSettings
    {
        [JsonProperty("minDistanceCoeff")]
        public float MinDistanceCoeff;
        
        [JsonProperty("maxDistanceCoeff")]
        public float MaxDistanceCoeff;

        [JsonProperty("leftCircleLimit")]
        [Range(0, 180)]
        public int LeftCircleLimit;

        [JsonProperty("rightCircleLimit")]
        [Range(0, 180)]
        public int RightCircleLimit;
    }
}
