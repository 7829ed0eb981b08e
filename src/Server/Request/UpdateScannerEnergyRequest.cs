/*
 * Refreshes scanner energy: the whole reply is deserialized into galaxy exploration data, which
 * replaces the player's stored copy; a loading popup is requested and errors are ignored.
 */
using Data;
using GalaxyExploration;
using Newtonsoft.Json;
using Zenject;

namespace Server.Request
{
    public class UpdateScannerEnergyRequest : BaseRequest
    {
        [Inject] private PlayerData _playerData;
        
        public override string UrlExtension => "UpdateScannerEnergy";

        public override bool NeedsLoadingPopup => true;

        public override void OnComplete(string result)
        {
            _playerData.GalaxyExplorationData = Deserialize<GalaxyExplorationData>(result);
        }
        
        public override void OnError(string error)
        {
        }
    }
}
