/*
 * Newtonsoft.Json maps the JSON keys maxLevel and minRating onto these public integer fields.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class LimitationData
{
    [JsonProperty("maxLevel")]
    public int maxLevel;
    [JsonProperty("minRating")]
    public int minRating;
}
