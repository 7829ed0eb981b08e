/*
 * Fetches booster data from the server and stores it on the player, replacing any earlier value.
 */
using Data;
using Data.Boosters;
using Zenject;

namespace Server.Request
{
    public class GetBoosterData : BaseRequest<BoostersData>
    {
        [Inject] private PlayerData _player;
        public override string UrlExtension { get { return "GetBoosterData"; } }
        
        protected override void OnComplete(BoostersData response)
        {
            _player.Boosters = response;
        }
    }
}
