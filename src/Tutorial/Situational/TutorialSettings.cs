/*
 * Data shape for tutorial settings deserialized from server JSON with Newtonsoft.Json. It is a
 * list of reward packs whose fields map to short JSON keys.
 */
using System.Collections.Generic;
using Data.Modules;
using Newtonsoft.Json;

namespace Tutorial.Situational
{
    /// <summary>
    /// Структура для десериализации загруженных с сервера настроек туториала.
    /// </summary>
    [System.Serializable]
    public class TutorialSettings
    {
        [JsonProperty("packs")] 
        public List<ResourcesPack> Packs = new List<ResourcesPack>();

        /// <summary>
        /// Пак награды за шаг.
        /// </summary>
        [System.Serializable]
        public struct ResourcesPack
        {
            /// <summary>
            /// Pack id, such as the value requested by GrantTutorialResourcesStep. For example,
            /// {"id":"p","s":100} gives Soft 100 and leaves the other fields at their defaults.
            /// </summary>
            [JsonProperty("id")] 
            public string Id;
            [JsonProperty("s")]
            public long Soft;
            [JsonProperty("h")]
            public long Hard;
            [JsonProperty("c")]
            public long Chips;
            [JsonProperty("g")]
            public long GoldChips;
            /// <summary>
            /// The mi and pi keys name a module and one of its parameters.
            /// </summary>
            [JsonProperty("mi")]
            public string ModuleId;
            [JsonProperty("pi")]
            public ModuleParameterType ParameterId;
            [JsonProperty("gc")] 
            public List<string> GalaxyCoordinates;
            [JsonProperty("bs")]
            public string BoosterId;
            /// <summary>
            /// The gcsn key holds the slot number for the coordinates slot, and rtrse flags
            /// resources meant to restore scanner energy.
            /// </summary>
            [JsonProperty("gcsn")]
            public int GalaxyCoordinatesSlotNumber;
            [JsonProperty("rtrse")]
            public bool ResourcesToRestoreScannerEnergy;
        }
    }
}
