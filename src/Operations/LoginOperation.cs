/*
 * Completes immediately when no login type is available. Otherwise it logs in and completes on the
 * first ConfigApplied event.
 */
using Zenject;

namespace Operations
{
    public class LoginOperation : AbstractOperation
    {
        [Inject]
        private ServerManager _serverManager;

        protected override void StartOperationInternal()
        {
            if (!_serverManager.IsLoginTypeExists())
            {
                CompleteOperation();
                return;
            }

            // Attached before Login so an event raised during the call is not missed.
            EventManager.Attach<ConfigApplied>(OnConfigApplied);

            _serverManager.Login();
        }
        
        private void OnConfigApplied(ConfigApplied e)
        {
            // Detaches first so later config events do not complete the step again.
            EventManager.Detach<ConfigApplied>(OnConfigApplied);
            
            CompleteOperation();
        }
    }
}
