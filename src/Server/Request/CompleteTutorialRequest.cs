/*
 * Marks a tutorial complete behind a loading popup, stores the returned tutorial data on the
 * player, then runs the optional callback and raises a completion event naming the tutorial id.
 */
using System;
using Data;
using Events;
using Zenject;

namespace Server.Request
{
    public class CompleteTutorialRequest : BaseRequest<TutorialData>
    {
        [Inject] private readonly PlayerData _playerData;
        private readonly Action _onComplete;
        private readonly string _tutorialId;

        public override bool NeedsLoadingPopup
        {
            get { return true; }
        }

        public override string UrlExtension
        {
            get { return "CompleteTutorial"; }
        }

        public CompleteTutorialRequest(string tutorialId, Action onComplete = null)
        {
            _tutorialId = tutorialId;
            Parameters["tutorialId"] = tutorialId;
            _onComplete = onComplete;
        }

        protected override void OnComplete(TutorialData response)
        {
            // Player data is updated first so the callback and event listeners both see the
            // completed state.
            _playerData.TutorialData = response;
            _onComplete?.Invoke();
            EventManager.Send(new TutorialCompletedEvent(_tutorialId));
        }
    }
}
