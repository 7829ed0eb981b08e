// Stand-in for the DI library's Zenject.DiContainer and its binding syntax (library not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Zenject.Internal;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal enum BindingSource
    {
        Default,
        Instance,
        NewComponentOnNewGameObject,
        ComponentInNewPrefab,
        ComponentInNewPrefabResource
    }

    internal sealed class Binding
    {
        public readonly List<Type> Contracts = new List<Type>();
        public Type ConcreteType;
        public BindingSource Source;
        public object Instance;
        public Object Prefab;
        public string ResourcePath;
        public string GameObjectName;
        public bool Single;
        public bool NonLazy;
    }

    public sealed class BindingBuilder
    {
        private readonly Binding _binding;

        internal BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public BindingBuilder To<TConcrete>()
        {
            return To(typeof(TConcrete));
        }

        public BindingBuilder To(Type concreteType)
        {
            foreach (var contract in _binding.Contracts)
            {
                if (!contract.IsAssignableFrom(concreteType))
                {
                    throw new ZenjectException($"Cannot bind {contract.Name} to {concreteType.Name}: not derived from it");
                }
            }
            _binding.ConcreteType = concreteType;
            return this;
        }

        public BindingBuilder FromInstance(object instance)
        {
            _binding.Source = BindingSource.Instance;
            _binding.Instance = instance;
            if (instance != null)
            {
                _binding.ConcreteType = instance.GetType();
            }
            return this;
        }

        public BindingBuilder FromScriptableObject(ScriptableObject scriptableObject)
        {
            return FromInstance(scriptableObject);
        }

        public BindingBuilder FromNewComponentOnNewGameObject()
        {
            _binding.Source = BindingSource.NewComponentOnNewGameObject;
            return this;
        }

        public BindingBuilder FromComponentInNewPrefab(Object prefab)
        {
            if (prefab is null)
            {
                throw new ZenjectException($"FromComponentInNewPrefab for {_binding.ConcreteType.Name}: prefab is null");
            }
            _binding.Source = BindingSource.ComponentInNewPrefab;
            _binding.Prefab = prefab;
            return this;
        }

        public BindingBuilder FromComponentInNewPrefabResource(string resourcePath)
        {
            _binding.Source = BindingSource.ComponentInNewPrefabResource;
            _binding.ResourcePath = resourcePath;
            return this;
        }

        public BindingBuilder WithGameObjectName(string gameObjectName)
        {
            _binding.GameObjectName = gameObjectName;
            return this;
        }

        public BindingBuilder AsSingle()
        {
            _binding.Single = true;
            return this;
        }

        public void NonLazy()
        {
            _binding.NonLazy = true;
        }
    }

    public class DiContainer : IInstantiator
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly Dictionary<Type, List<Binding>> _byContract = new Dictionary<Type, List<Binding>>();
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        private readonly HashSet<Type> _constructing = new HashSet<Type>();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private int _flushedBindings;

        public DiContainer()
        {
        }

        public DiContainer(DiContainer parentContainer)
        {
            ParentContainer = parentContainer;
        }

        public DiContainer ParentContainer { get; }

        public Transform DefaultParent { get; set; }

        public BindingBuilder Bind<TContract>()
        {
            return Bind(typeof(TContract));
        }

        public BindingBuilder Bind(Type contractType)
        {
            return AddBinding(new[] { contractType }, contractType);
        }

        public BindingBuilder BindInterfacesAndSelfTo<T>()
        {
            return BindInterfacesAndSelfTo(typeof(T));
        }

        public BindingBuilder BindInterfacesAndSelfTo(Type type)
        {
            return AddBinding(type.GetInterfaces().Prepend(type), type);
        }

        private BindingBuilder AddBinding(IEnumerable<Type> contracts, Type concreteType)
        {
            var binding = new Binding { ConcreteType = concreteType };
            binding.Contracts.AddRange(contracts.Distinct());
            _bindings.Add(binding);
            foreach (var contract in binding.Contracts)
            {
                if (!_byContract.TryGetValue(contract, out var list))
                {
                    list = new List<Binding>();
                    _byContract[contract] = list;
                }
                list.Add(binding);
            }
            return new BindingBuilder(binding);
        }

        public bool HasBinding<TContract>()
        {
            return HasBinding(typeof(TContract));
        }

        public bool HasBinding(Type contractType)
        {
            return IsSelfContract(contractType) || _byContract.ContainsKey(contractType)
                || ParentContainer != null && ParentContainer.HasBinding(contractType);
        }

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract));
        }

        public object Resolve(Type contractType)
        {
            if (!TryResolve(contractType, null, out var value))
            {
                throw new ZenjectException($"Unable to resolve {contractType.FullName}: no binding found");
            }
            if (value == null)
            {
                throw new ZenjectException($"Unable to resolve {contractType.FullName}: the bound instance is null");
            }
            return value;
        }

        public void Inject(object injectable)
        {
            Inject(injectable, null);
        }

        public void Inject(object injectable, IEnumerable<object> extraArgs)
        {
            if (injectable == null)
            {
                throw new ZenjectException("Cannot inject into a null object");
            }
            InjectedObjects.Mark(injectable);
            // This stub silently ignores extra arguments that no member consumes, whereas Zenject
            // fails, reporting unnecessary parameters passed when injecting.
            InjectMembers(injectable, extraArgs?.ToList());
        }

        public T Instantiate<T>()
        {
            return Instantiate<T>(null);
        }

        public T Instantiate<T>(IEnumerable<object> extraArgs)
        {
            return (T)Instantiate(typeof(T), extraArgs);
        }

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            if (typeof(Component).IsAssignableFrom(concreteType))
            {
                throw new ZenjectException($"Cannot instantiate component {concreteType.Name} with 'new'; use InstantiateComponent");
            }
            var args = extraArgs?.ToList();
            var instance = Construct(concreteType, args);
            Inject(instance, args);
            return instance;
        }

        public GameObject InstantiatePrefab(Object prefab)
        {
            return InstantiatePrefab(prefab, null);
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            EngineLoop.BeginDeferAwake();
            try
            {
                var go = ClonePrefab(prefab, parentTransform, null, null, null);
                InjectGameObject(go);
                return go;
            }
            finally
            {
                EngineLoop.EndDeferAwake();
            }
        }

        public T InstantiatePrefabForComponent<T>(Object prefab)
        {
            return InstantiatePrefabForComponent<T>(prefab, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
        {
            return (T)(object)InstantiatePrefabForComponent(typeof(T), prefab, parentTransform, null, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform)
        {
            return (T)(object)InstantiatePrefabForComponent(typeof(T), prefab, parentTransform, position, rotation);
        }

        private Component InstantiatePrefabForComponent(Type componentType, Object prefab, Transform parent, Vector3? position, Quaternion? rotation)
        {
            EngineLoop.BeginDeferAwake();
            try
            {
                var go = ClonePrefab(prefab, parent, position, rotation, null);
                var component = FindComponent(go, componentType);
                InjectGameObject(go);
                return component;
            }
            finally
            {
                EngineLoop.EndDeferAwake();
            }
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject);
        }

        public Component InstantiateComponent(Type componentType, GameObject gameObject)
        {
            EngineLoop.BeginDeferAwake();
            try
            {
                var component = gameObject.AddComponent(componentType);
                Inject(component);
                return component;
            }
            finally
            {
                EngineLoop.EndDeferAwake();
            }
        }

        internal void ResolveRoots()
        {
            for (; _flushedBindings < _bindings.Count; _flushedBindings++)
            {
                var binding = _bindings[_flushedBindings];
                if (binding.NonLazy)
                {
                    GetInstance(binding, null);
                }
                else if (binding.Source == BindingSource.Instance)
                {
                    InjectOnce(binding.Instance);
                }
            }
        }

        internal void InjectOnce(object injectable)
        {
            if (!InjectedObjects.IsInjected(injectable))
            {
                Inject(injectable);
            }
        }

        internal void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Inject(behaviour);
            }
        }

        /// <summary>
        /// This stub initializes in the order the bindings were added, whereas Zenject's
        /// initializable manager first sorts them by their bound execution order.
        /// </summary>
        internal void InitializeAll()
        {
            foreach (var initializable in ResolveAllLocal(typeof(IInitializable)).Cast<IInitializable>())
            {
                initializable.Initialize();
            }
            _disposables.AddRange(ResolveAllLocal(typeof(IDisposable)).Cast<IDisposable>());
        }

        internal void DisposeAll()
        {
            var disposables = _disposables.ToList();
            _disposables.Clear();
            foreach (var disposable in disposables)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private IEnumerable<object> ResolveAllLocal(Type contractType)
        {
            if (!_byContract.TryGetValue(contractType, out var list))
            {
                return Enumerable.Empty<object>();
            }
            return list.ToList().Select(b => GetInstance(b, null)).Where(o => o != null).Distinct().ToList();
        }

        private static bool IsSelfContract(Type contractType)
        {
            return contractType == typeof(DiContainer) || contractType == typeof(IInstantiator);
        }

        private bool TryResolve(Type contractType, List<object> extraArgs, out object value)
        {
            if (extraArgs != null)
            {
                var index = extraArgs.FindIndex(contractType.IsInstanceOfType);
                if (index >= 0)
                {
                    value = extraArgs[index];
                    extraArgs.RemoveAt(index);
                    return true;
                }
            }
            if (IsSelfContract(contractType))
            {
                value = this;
                return true;
            }
            for (var container = this; container != null; container = container.ParentContainer)
            {
                if (container._byContract.TryGetValue(contractType, out var list))
                {
                    if (list.Count > 1)
                    {
                        throw new ZenjectException($"Found multiple bindings for {contractType.FullName} while resolving a single instance");
                    }
                    value = container.GetInstance(list[0], contractType);
                    return true;
                }
            }
            value = null;
            return false;
        }

        private object GetInstance(Binding binding, Type requestedContract)
        {
            if (binding.Source == BindingSource.Instance)
            {
                InjectOnce(binding.Instance);
                return binding.Instance;
            }
            if (binding.Single && _singletons.TryGetValue(binding.ConcreteType, out var existing))
            {
                return existing;
            }
            if (_constructing.Contains(binding.ConcreteType))
            {
                throw new ZenjectException($"Circular dependency while creating {binding.ConcreteType.FullName}");
            }
            _constructing.Add(binding.ConcreteType);
            try
            {
                return Create(binding);
            }
            catch (ZenjectException e) when (requestedContract == null)
            {
                throw new ZenjectException($"Error while creating {binding.ConcreteType.FullName}: {e.Message}", e);
            }
            finally
            {
                _constructing.Remove(binding.ConcreteType);
            }
        }

        private void Register(Binding binding, object instance)
        {
            if (binding.Single)
            {
                _singletons[binding.ConcreteType] = instance;
            }
        }

        private object Create(Binding binding)
        {
            var concrete = binding.ConcreteType;
            if (binding.Source == BindingSource.Default && !typeof(Component).IsAssignableFrom(concrete))
            {
                var instance = Construct(concrete, null);
                Register(binding, instance);
                _constructing.Remove(concrete);
                Inject(instance);
                return instance;
            }

            EngineLoop.BeginDeferAwake();
            try
            {
                Component component;
                GameObject root;
                switch (binding.Source)
                {
                    case BindingSource.ComponentInNewPrefab:
                    case BindingSource.ComponentInNewPrefabResource:
                        var prefab = binding.Source == BindingSource.ComponentInNewPrefab
                            ? binding.Prefab
                            : Resources.Load(binding.ResourcePath, concrete) ?? Resources.Load<GameObject>(binding.ResourcePath);
                        if (prefab == null)
                        {
                            throw new ZenjectException(binding.Source == BindingSource.ComponentInNewPrefab
                                ? $"Prefab for {concrete.Name} is null or destroyed"
                                : $"No prefab found at resource path '{binding.ResourcePath}' for {concrete.Name}");
                        }
                        root = ClonePrefab(prefab, null, null, null, binding.GameObjectName);
                        component = FindComponent(root, concrete);
                        break;
                    default:
                        component = binding.Source == BindingSource.Default ? (Component)Object.FindObjectOfType(concrete) : null;
                        if (component != null)
                        {
                            Register(binding, component);
                            _constructing.Remove(concrete);
                            InjectOnce(component);
                            return component;
                        }
                        root = NewGameObject(binding.GameObjectName ?? concrete.Name);
                        component = root.AddComponent(concrete);
                        break;
                }
                Register(binding, component);
                _constructing.Remove(concrete);
                InjectGameObject(root);
                return component;
            }
            finally
            {
                EngineLoop.EndDeferAwake();
            }
        }

        private object Construct(Type concreteType, List<object> extraArgs)
        {
            if (concreteType.IsAbstract || concreteType.IsInterface)
            {
                throw new ZenjectException($"Cannot instantiate abstract type {concreteType.FullName}");
            }
            var constructor = InjectTypeInfo.Get(concreteType).Constructor;
            if (constructor == null)
            {
                if (concreteType.IsValueType)
                {
                    return Activator.CreateInstance(concreteType);
                }
                throw new ZenjectException($"No usable constructor on {concreteType.FullName}");
            }
            var parameters = constructor.GetParameters();
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var info = InjectTypeInfo.ForParameter(parameters[i]);
                if (!ResolveMember(info, extraArgs, $"parameter '{parameters[i].Name}' of {concreteType.Name} constructor", out values[i]))
                {
                    values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
                }
            }
            try
            {
                return constructor.Invoke(values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private bool ResolveMember(InjectableInfo info, List<object> extraArgs, string what, out object value)
        {
            if (TryResolve(info.Type, extraArgs, out value) && value != null)
            {
                return true;
            }
            if (info.Optional)
            {
                return false;
            }
            throw new ZenjectException(value == null && HasBinding(info.Type)
                ? $"Unable to resolve {info.Type.FullName} for {what}: the bound instance is null"
                : $"Unable to resolve {info.Type.FullName} for {what}: no binding found");
        }

        private void InjectMembers(object injectable, List<object> extraArgs)
        {
            var type = injectable.GetType();
            var info = InjectTypeInfo.Get(type);
            foreach (var field in info.Fields)
            {
                var member = new InjectableInfo(field.FieldType, InjectTypeInfo.IsOptional(field));
                if (ResolveMember(member, extraArgs, $"field '{field.Name}' of {type.Name}", out var value))
                {
                    field.SetValue(injectable, value);
                }
            }
            foreach (var property in info.Properties)
            {
                var member = new InjectableInfo(property.PropertyType, InjectTypeInfo.IsOptional(property));
                if (ResolveMember(member, extraArgs, $"property '{property.Name}' of {type.Name}", out var value))
                {
                    property.SetValue(injectable, value);
                }
            }
            foreach (var method in info.Methods)
            {
                var parameters = method.GetParameters();
                var values = new object[parameters.Length];
                for (var i = 0; i < parameters.Length; i++)
                {
                    ResolveMember(InjectTypeInfo.ForParameter(parameters[i]), extraArgs,
                        $"parameter '{parameters[i].Name}' of {type.Name}.{method.Name}", out values[i]);
                }
                try
                {
                    method.Invoke(injectable, values);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private GameObject NewGameObject(string gameObjectName)
        {
            var go = new GameObject(gameObjectName);
            if (DefaultParent != null)
            {
                go.transform.SetParent(DefaultParent, false);
            }
            return go;
        }

        private GameObject ClonePrefab(Object prefab, Transform parent, Vector3? position, Quaternion? rotation, string gameObjectName)
        {
            var prefabObject = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (prefabObject == null)
            {
                throw new ZenjectException($"Cannot instantiate prefab '{prefab}': it is null, destroyed or not a GameObject/Component");
            }
            parent = parent != null ? parent : DefaultParent;
            var clone = position.HasValue
                ? Object.Instantiate(prefabObject, position.Value, rotation ?? Quaternion.identity, parent)
                : Object.Instantiate(prefabObject, parent);
            if (gameObjectName != null)
            {
                clone.name = gameObjectName;
            }
            return clone;
        }

        private static Component FindComponent(GameObject gameObject, Type componentType)
        {
            var component = gameObject.GetComponentsInChildren(componentType, true).FirstOrDefault();
            if (component == null)
            {
                throw new ZenjectException($"Instantiated prefab '{gameObject.name}' has no component {componentType.Name}");
            }
            return component;
        }
    }
}
