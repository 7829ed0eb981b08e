/*
 * Fetches tutorial progress from the server and stores it on the player, replacing whatever
 * tutorial data was held before.
 */
using Data;
using Zenject;

namespace Server.Request
{
    public class GetTutorialDataRequest : BaseRequest<TutorialData>
    {
        [Inject] private readonly PlayerData _playerData;
        
        public override string UrlExtension
        {
            get { return "GetTutorialData"; }
        }

        protected override void OnComplete(TutorialData response)
        {
            _playerData.TutorialData = response;
        }
    }
}
