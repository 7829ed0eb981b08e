/*
 * Sends a version check request with CompleteOperation as its callback, so the step finishes when
 * that callback runs.
 */
using Server.Request;
using Zenject;

namespace Operations
{
    public class CheckVersionOperation : AbstractOperation
    {
        [Inject]
        private ServerManager _serverManager;

        protected override void StartOperationInternal()
        {
            _serverManager.Send(new CheckVersionRequest(CompleteOperation));
        }
    }
}
