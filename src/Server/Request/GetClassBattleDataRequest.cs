/*
 * Fetches class battle matchmaking data and hands it to the matchmaking service.
 */
using Data;
using Data.Matchmaking;
using Zenject;

namespace Server.Request
{
    public class GetClassBattleDataRequest : BaseRequest<ClassBattleData>
    {
        [Inject] private readonly MatchmakingService _matchmakingService;

        public override string UrlExtension
        {
            get { return "GetClassBattleData"; }
        }

        /// <summary>
        /// Get-only and set once in the constructor, so each instance fixes whether a loading popup
        /// shows.
        /// </summary>
        public override bool NeedsLoadingPopup { get; }

        /// <summary>
        /// The parameterless form shows no loading popup.
        /// </summary>
        public GetClassBattleDataRequest() : this(false)
        {
         
        }

        public GetClassBattleDataRequest(bool showLoadingPopup)
        {
            NeedsLoadingPopup = showLoadingPopup;
        }

        protected override void OnComplete(ClassBattleData response)
        {
            _matchmakingService.UpdateData(response);
        }
    }
}
