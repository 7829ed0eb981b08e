/*
 * Fetches the player's ship scheme data behind a loading popup and stores it on the player,
 * replacing the earlier schemes.
 */
using Data;
using Server.Response;
using Zenject;

namespace Server.Request
{
    public class GetSchemeDataRequest : BaseRequest<ShipSchemesData>
    {
        [Inject] private PlayerData _player;
        public override string UrlExtension
        {
            get { return "GetSchemeData"; }
        }
        
        public override bool NeedsLoadingPopup => true;

        protected override void OnComplete(ShipSchemesData response)
        {
            _player.ShipSchemes = response;
        }
    }
}
