/*
 * Fetches FFA data from the server and copies only its timer onto the player; nothing else from
 * the reply is used here.
 */
using Data;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class GetFFADataRequest : BaseRequest<GetFFADataResponse>
    {
        [Inject] private PlayerData _player;

        public override string UrlExtension
        {
            get { return "GetFFAData"; }
        }

        protected override void OnComplete(GetFFADataResponse response)
        {
            _player.FfaTimer = response.FFATimer;
        }
    }
}
