/*
 * Removes a pending galaxy coordinates entry by id behind a loading popup and replaces the
 * player's whole galaxy exploration data with the state the server returns; errors are ignored.
 */
using Data;
using GalaxyExploration;
using Zenject;

namespace Server.Request
{
    public class RemovePendingCoordinatesRequest : BaseRequest
    {
        [Inject] private readonly PlayerData _playerData;

        public RemovePendingCoordinatesRequest(long id)
        {
            Parameters["coordinatesId"] = id.ToString();
        }
        
        public override string UrlExtension
        {
            get { return "RemovePendingGalaxyCoordinates"; }
        }

        public override bool NeedsLoadingPopup { get { return true; } }

        public override void OnComplete(string result)
        {
            _playerData.GalaxyExplorationData = Deserialize<GalaxyExplorationData>(result);
        }

        public override void OnError(string error)
        {
        }
    }
}
