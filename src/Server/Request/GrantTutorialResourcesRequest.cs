/*
 * Claims a tutorial resource bundle by id behind a loading popup, works out soft and hard gains,
 * applies the reply through the player service, then passes the gains to the optional callback and
 * currency tracking.
 */
using System;
using Data;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class GrantTutorialResourcesRequest : BaseRequest<TutorialResourcesResponse>
    {
        [Inject] private PlayerService _playerService;
        [Inject] private PlayerData _playerData;
        private readonly Action<int,int> _onComplete;

        public override bool NeedsLoadingPopup { get { return true; } }

        public override string UrlExtension
        {
            get { return "GrantTutorialResources"; }
        }

        public GrantTutorialResourcesRequest(string resourcesId, Action<int, int> onComplete = null)
        {
            Parameters["resourcesId"] = resourcesId;
            _onComplete = onComplete;
        }

        protected override void OnComplete(TutorialResourcesResponse response)
        {
            // Gains are taken before the reply is applied, since afterwards they would be zero;
            // e.g. 500 soft held and 800 returned gives 300.
            var soft = response.Currency.NewSoftValue - _playerData.SoftCurrency;
            var hard = response.Currency.NewHardValue - _playerData.HardCurrency;
            _playerService.ApplyTutorialResourcesResponse(response);
            _onComplete?.Invoke(soft, hard);
            
            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(soft, hard);
        }
    }
}
