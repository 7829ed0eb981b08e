/*
 * Fetches tech unlocks from the server and applies them to the player, passing false as the second
 * argument of SetTechUnlocks.
 */
using Data;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class GetTechDataRequest : BaseRequest<TechDataResponse>
    {
        [Inject] private readonly PlayerData _player;
        public override string UrlExtension
        {
            get { return "GetTechData"; }
        }
        
        protected override void OnComplete(TechDataResponse response)
        {
            _player.SetTechUnlocks(response.Tech, false);
        }
    }
}
