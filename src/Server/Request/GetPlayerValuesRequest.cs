/*
 * Fetches the player's values from the server and hands the whole response to the player service
 * to apply.
 */
using Data;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class GetPlayerValuesRequest : BaseRequest<PlayerValuesResponse>
    {
        [Inject] private PlayerService _playerService;

        public override string UrlExtension
        {
            get { return "GetPlayerValues"; }
        }

        protected override void OnComplete(PlayerValuesResponse response)
        {
            _playerService.ApplyPlayerValuesResponse(response);
        }
    }
}
