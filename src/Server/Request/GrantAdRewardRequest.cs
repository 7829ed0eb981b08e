/*
 * Asks the server to grant the ad-watch reward behind a loading popup, stores the returned ad
 * data, sets the new hard currency, and uses the gain to show a popup and report to both tracking
 * systems.
 */
using Data;
using Data.Purchases;
using Server.Response;
using UI.Popup;
using Zenject;

namespace Server.Request
{
    public class GrantAdRewardRequest : BaseRequest<GrantAdRewardResponse>
    {
        [Inject] private readonly PlayerData _player;
        [Inject] private readonly PopupManager _popupManager;

        public override bool NeedsLoadingPopup { get { return true; } }

        public override string UrlExtension
        {
            get { return "GrantAdReward"; }
        }

        protected override void OnComplete(GrantAdRewardResponse response)
        {
            _player.SetAdData(response.Data);
            // SetHard returns the change in the balance, so a grant comes back as a positive gain.
            var hardGain = _player.SetHard(response.NewHard);
            
            SendAnalytics(hardGain);
        }

        private void SendAnalytics(int hardGain)
        {
            // The gain popup is shown for any gain value passed in, including 0.
            _popupManager.ShowHardGainPopup(hardGain, false);
            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(0, hardGain);
            TrackerManager.Create(TrackEventName.TE_VideoRewardedEnd)
                .AddAttribute("RewardCelestium", hardGain)
                .AddCurrentLevel()
                .Flush();
        }
    }
}
