/*
 * Shows the totals of soft currency, hard currency and experience from a campaign's rewards, plus
 * the first reward module if there is one. The shown campaign is kept, so refresh requests and
 * reward-taken events for it recompute the figures through the campaign service.
 */
using Campaign;
using Campaign.Settings;
using Data;
using ShipBuilding.Modules;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Campaigns.UI
{
    public class CampaignSummaryPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _summarySoftCurrency;

        [SerializeField]
        private Text _summaryHardCurrency;

        [SerializeField]
        private Text _summaryExpierence;
        
        [SerializeField]
        private ModuleIcon _module;

        [Inject]
        private CampaignService _campaignService;

        public CampaignSettings CampaignSettings { get; private set; }

        private void Awake()
        {
            EventManager.Attach<RefreshCampaignsRequested>(Refresh);
            _campaignService.RewardTaken += OnRewardTaken;
        }

        private void OnDestroy()
        {
            _campaignService.RewardTaken -= OnRewardTaken; 
            EventManager.Detach<RefreshCampaignsRequested>(Refresh);
        }

        /// <summary>
        /// Recomputes the figures for the stored campaign. If none has been set,
        /// SetCampaignSettings simply returns.
        /// </summary>
        private void Refresh(RefreshCampaignsRequested obj)
        {
            SetCampaignSettings(CampaignSettings);
        }

        private void OnRewardTaken(string campaign, string reward)
        {
            // Rewards taken in other campaigns leave this panel unchanged.
            if (campaign != CampaignSettings.Id)
            {
                return;
            }
            
            SetCampaignSettings(CampaignSettings);
        }

        public void SetCampaignSettings(CampaignSettings campaignSettings)
        {
            // A null argument keeps both the previous display and the stored settings.
            if (campaignSettings == null)
            {
                return;
            }

            CampaignSettings = campaignSettings;

            _summarySoftCurrency.text = _campaignService.GetSummarySoftCurrency(campaignSettings).ToString();
            _summaryHardCurrency.text = _campaignService.GetSummaryHardCurrency(campaignSettings).ToString();
            _summaryExpierence.text = _campaignService.GetSummaryExperienceCurrency(campaignSettings).ToString();
            
            var module = _campaignService.GetFirstModuleInRewards(campaignSettings);
            if (!string.IsNullOrEmpty(module))
            {
                var modulePrefab = CustomScriptableObject<ModuleDatabase>.Instance.GetModulePrefab(module);
                _module.SetModule(modulePrefab );
            }
            // Hides the module icon when no reward module exists. Its prefab is only replaced when
            // one does exist.
            _module.gameObject.SetActive(!string.IsNullOrEmpty(module));
        }
    }
}
