/*
 * Carries an opponent's ship build, player name and modules, keyed for Newtonsoft JSON.
 */
using Data;
using Data.Modules;
using Newtonsoft.Json;

public class OpponentData
{
    [JsonProperty("ship")]
    public ShipBuildData Ship { get; set; }

    [JsonProperty("playerName")]
    public string PlayerName { get; set; }

    [JsonProperty("md")]
    public ModulesData ModulesData { get; set; }
}
