/*
 * Three boolean switches for the shipyard view, parsed from graphicsSwitchSettings and stored in
 * Settings by ConfigLoader.
 */
using Newtonsoft.Json;

namespace Data 
{
    [System.Serializable]
    public class GraphicsSwitchSettings 
    {
        [JsonProperty("hangarLightAtShipyard")] public bool HangarLightAtShipyard;
        [JsonProperty("prettyLight1AtShipyard")] public bool PrettyLight1AtShipyard;
        [JsonProperty("prettyLight2AtShipyard")] public bool PrettyLight2AtShipyard;
    }
}
