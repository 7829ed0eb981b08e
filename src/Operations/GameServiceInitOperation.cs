/*
 * Initializes the games service controller and completes on its first LoginCompleted notification,
 * whether login succeeded or not.
 */
using Utils.GamesService;
using Zenject;

namespace Operations
{
    public class GameServiceInitOperation : AbstractOperation
    {
        [Inject]
        private GamesServiceController _gamesServiceController;

        protected override void StartOperationInternal()
        {
            // Subscribing before Init catches a completion that fires during Init.
            _gamesServiceController.LoginCompleted += OnLoginCompleted;
            _gamesServiceController.Init();
        }

        private void OnLoginCompleted(bool result)
        {
            // Detaches first so later logins don't complete the step again.
            _gamesServiceController.LoginCompleted -= OnLoginCompleted;
            CompleteOperation();
        }
    }
}
