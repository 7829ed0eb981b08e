/*
 * One dialogue line: a text key, a portrait, background options, anchoring and close behaviour.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Campaign.Settings
{
    [Serializable]
    public class PhraseSettings
    {
        [JsonProperty("textId")]
        public string TextId;

        /// <summary>
        /// These initializers stay in effect when the JSON omits the field.
        /// </summary>
        [JsonProperty("portraitId")]
        public string PortraitId = "TutorialHead";

        [JsonProperty("showBackground")]
        public bool ShowBackground = true;

        [JsonProperty("raycastBackground")]
        public bool RaycastBackground = true;

        /// <summary>
        /// Range only limits the inspector slider; deserialized values are not clamped.
        /// </summary>
        [Range(0, 1)]
        [JsonProperty("backgroundAlpha")]
        public float BackgroundAlpha = 0.5f;

        [JsonProperty("anchors")]
        public TextAnchor Anchors;
        
        [JsonProperty("tapToContinue")]
        public bool TapToContinueLabel;
        
        [JsonProperty("closeByClick")]
        public bool CloseByClick;

        /// <summary>
        /// With the default portrait this gives "TutorialHead_head".
        /// </summary>
        [JsonIgnore]
        public string PortraitImageId => PortraitId + "_head";
    }
}
