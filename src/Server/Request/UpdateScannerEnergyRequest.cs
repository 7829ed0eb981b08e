using Data;
using GalaxyExploration;
using Newtonsoft.Json;
using Zenject;

namespace Server.Request
{
    /// <summary>
    /// Refreshes scanner energy by replacing the whole galaxy exploration data with the server
    /// copy.
    /// </summary>
    public class UpdateScannerEnergyRequest : BaseRequest
    {
        [Inject] private PlayerData _playerData;
        
        public override string UrlExtension => "UpdateScannerEnergy";

        public override bool NeedsLoadingPopup => true;

        public override void OnComplete(string result)
        {
            var galaxyExploration = Deserialize<GalaxyExplorationData>(result);
            _playerData.GalaxyExplorationData = galaxyExploration;
        }
        
        public override void OnError(string error)
        {
        }
    }
}
