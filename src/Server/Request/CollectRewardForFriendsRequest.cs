/*
 * Collects the reward for friends, reports the hard currency gained, applies the returned currency
 * and next reset time to the player, and raises an event carrying the gain.
 */
using Data;
using Events;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class CollectRewardForFriendsRequest : BaseRequest<CollectRewardForFriendsResponse>
    {
        [Inject] private readonly PlayerData _playerData;
        [Inject] private readonly PlayerService _playerService;
        
        public CollectRewardForFriendsRequest(int friends)
        {
            Parameters["friends"] = friends.ToString();
        }
        
        public override string UrlExtension
        {
            get { return "CollectRewardsForFriends"; }
        }

        protected override void OnComplete(CollectRewardForFriendsResponse response)
        {
            // Computed before ApplyCurrencyResponse runs, because afterwards the stored hard value
            // already equals the new one and the difference would be zero.
            var hardGain = response.Currency.NewHardValue - _playerData.HardCurrency;

            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(0, hardGain);
            _playerService.ApplyCurrencyResponse(response.Currency);
            _playerData.TimeOfNextRewardForFriends = response.NextResetTime;
            EventManager.Send(new ClaimRewardsFriends(hardGain));
        }
    }
}
