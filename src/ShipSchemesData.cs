/*
 * Server response listing unlocked ships with their mod masks, and ship schemes with counts. Both
 * lists start empty, so a key absent from the JSON leaves an empty list rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Server.Response;

public class ShipSchemesData : IResponse
{
    [JsonProperty("unlocked")]
    public List<ShipUnlockData> UnlockedShips = new List<ShipUnlockData>();
    
    [JsonProperty("schemes")]
    public List<SchemeData> Schemes = new List<SchemeData>();
}

public class SchemeData
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("c")] public int Count { get; set; }
}

public class ShipUnlockData
{
    [JsonProperty("id")]
    public string ShipId { get; set; }
    
    [JsonProperty("m")]
    public int ModMask { get; set; }
}
