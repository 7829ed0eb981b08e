// Host (the engine's part): the tools that live on the ProjectContext for the whole run: the error report and the replay recorder.
using Installers;
using IntegrationTests;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils.ReplayRecord;

namespace Host
{
    public static partial class Assets
    {
        /// <summary>
        /// ErrorSender and ReplayRecordController are components that no code adds: in the
        /// project they sit on an object that lives for the whole run, here the ProjectContext.
        /// </summary>
        static partial void ConfigureTools(ProjectInstaller installer)
        {
            installer.gameObject.AddComponent<ErrorSender>();
            installer.gameObject.AddComponent<ReplayRecordController>();
            EngineLoop.BeginPrefab();
            try
            {
                // The event system TestExecutor swaps in: its input module reads the simulated touches of TestInput.
                Resources.Register("TestEventSystem", new GameObject("TestEventSystem", typeof(EventSystem), typeof(TestInput), typeof(TestInputModule)));
            }
            finally
            {
                EngineLoop.EndPrefab();
            }
        }
    }
}
