/*
 * Shows a reward hex that defaults to the soft-currency icon and raises RewardClicked with itself
 * when tapped.
 */
using Campaign.Settings;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Campaigns.UI
{
    public class CampaignRewardButton : AbstractCampaignActionButton<CampaignRewardSettings>, IPointerClickHandler
    {
        public event Action<CampaignRewardButton> RewardClicked;

        protected override string DefaultIconId { get; } = "IconSoft";

        public void OnPointerClick(PointerEventData eventData)
        {
            RewardClicked?.Invoke(this);
        }
    }
}
