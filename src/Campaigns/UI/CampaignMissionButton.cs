/*
 * Shows a mission hex that always uses the mission icon, shows an index label and raises
 * MissionClicked with itself when tapped.
 */
using Campaign.Settings;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Campaigns.UI
{
    public class CampaignMissionButton : AbstractCampaignActionButton<CampaignMissionSettings>, IPointerClickHandler
    {
        private Text _indexText;
        
        public event Action<CampaignMissionButton> MissionClicked;
        
        /// <summary>
        /// Ignores any icon in the settings, so the mission icon is always used.
        /// </summary>
        protected override string IconId => DefaultIconId;
        protected override string DefaultIconId { get; } = "mission_small";

        /// <summary>
        /// The search includes inactive children and caches the first Text found. While none is
        /// found, each access searches again.
        /// </summary>
        private Text IndexText => _indexText ?? (_indexText = GetComponentInChildren<Text>(true));

        protected override void Awake()
        {
            base.Awake();
            
            if (IndexText != null)
            {
                // The label may start inactive, since the lookup includes inactive objects, so it
                // is switched on here.
                IndexText.gameObject.SetActive(true);
            }
        }

        public string Text
        {
            set
            {
                if (IndexText == null)
                {
                    return;
                }
                
                IndexText.text = value;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            MissionClicked?.Invoke(this);
        }

        /// <summary>
        /// An available mission gets the hex's available-state colour. Returning true makes the
        /// base class skip Hex.Highlight.
        /// </summary>
        protected override bool OverrideHexColor()
        {
            if (!IsAvailable)
            {
                return false;
            }
            
            Hex.SetAvailableStateColor();
            return true;
        }
    }
}
