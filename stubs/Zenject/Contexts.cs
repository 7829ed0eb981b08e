// Stand-in for the DI library's Zenject.MonoInstaller, ProjectContext and SceneContext (library not available here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject]
        protected DiContainer Container { get; set; }

        /// <summary>
        /// Here an installer that doesn't override this does nothing, whereas Zenject's base
        /// InstallBindings throws NotImplementedException.
        /// </summary>
        public virtual void InstallBindings()
        {
        }
    }

    public abstract class Context : MonoBehaviour
    {
        [SerializeField]
        private List<MonoInstaller> _monoInstallers = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        public bool HasInstalled { get; private set; }

        public List<MonoInstaller> Installers => _monoInstallers;

        protected void RunInstall(DiContainer container, IEnumerable<MonoInstaller> extraInstallers)
        {
            if (HasInstalled)
            {
                throw new ZenjectException($"{GetType().Name} on '{name}' has already been installed");
            }
            HasInstalled = true;
            Container = container;
            if (extraInstallers != null)
            {
                foreach (var installer in extraInstallers.Where(i => i != null && !_monoInstallers.Contains(i)))
                {
                    _monoInstallers.Add(installer);
                }
            }
            EngineLoop.BeginDeferAwake();
            try
            {
                foreach (var installer in _monoInstallers.Where(i => i != null))
                {
                    container.Inject(installer);
                    installer.InstallBindings();
                }
                container.ResolveRoots();
                InjectOwnObjects();
            }
            finally
            {
                EngineLoop.EndDeferAwake();
            }
            // This stub calls IInitializable.Initialize right at the end of install, inside Awake,
            // whereas Zenject's kernel calls it later, from its Start.
            container.InitializeAll();
        }

        protected virtual void InjectOwnObjects()
        {
        }

        protected virtual void OnDestroy()
        {
            Container?.DisposeAll();
        }
    }

    public class ProjectContext : Context
    {
        private static ProjectContext _instance;

        public static ProjectContext Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateFromResources();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            DontDestroyOnLoad(gameObject);
        }

        public void Install(params MonoInstaller[] installers)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            if (installers.Length == 0 && Installers.Count == 0)
            {
                installers = GetComponents<MonoInstaller>();
            }
            RunInstall(new DiContainer { DefaultParent = transform }, installers);
        }

        // As the library does: the context's own objects (the prefab's children) are injected too.
        protected override void InjectOwnObjects()
        {
            foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>(true))
            {
                Container.InjectOnce(behaviour);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ReferenceEquals(_instance, this))
            {
                _instance = null;
            }
        }

        private static void CreateFromResources()
        {
            var prefab = Resources.Load<GameObject>("ProjectContext");
            ProjectContext context;
            if (prefab != null && prefab.GetComponent<ProjectContext>() != null)
            {
                EngineLoop.BeginDeferAwake();
                try
                {
                    context = Instantiate(prefab).GetComponent<ProjectContext>();
                }
                finally
                {
                    EngineLoop.EndDeferAwake();
                }
            }
            else
            {
                context = new GameObject("ProjectContext").AddComponent<ProjectContext>();
            }
            context.Install(context.GetComponentsInChildren<MonoInstaller>(true));
        }
    }

    public class SceneContext : Context
    {
        public DiContainer ParentContainer { get; private set; }

        public void Run()
        {
            ParentContainer = ProjectContext.Instance.Container;
            RunInstall(new DiContainer(ParentContainer), null);
        }

        protected override void InjectOwnObjects()
        {
            foreach (var root in EngineLoop.RootGameObjects(gameObject.scene.handle))
            {
                foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    Container.InjectOnce(behaviour);
                }
            }
        }

        /// <summary>
        /// This stub installs on every Awake unless the context has already been installed, whereas
        /// Zenject's SceneContext runs on Awake only when its autoRun setting is on.
        /// </summary>
        private void Awake()
        {
            if (!HasInstalled)
            {
                Run();
            }
        }
    }
}
