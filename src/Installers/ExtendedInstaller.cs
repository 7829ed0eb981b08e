/*
 * Wraps common Zenject binding chains in short helpers for derived installers. Every helper binds
 * a single instance and marks it NonLazy, so it is created when the container is built rather than
 * on first request. Helpers ending in Self bind only the given type; the others also bind each
 * interface that type implements. The Mono variants create the component on a new GameObject, from
 * a prefab, or from a prefab loaded from Resources, naming the object after the type.
 */
using UnityEngine;
using Zenject;

namespace Installers
{
	public abstract class ExtendedInstaller : MonoInstaller
	{
		protected void Bind<T>()
		{
			Container.BindInterfacesAndSelfTo<T>().AsSingle().NonLazy();
		}
		
		protected void Bind<T>(T instance)
		{
			Container.BindInterfacesAndSelfTo<T>().FromInstance(instance).AsSingle().NonLazy();
		}

		protected void BindSelf<T>()
		{
			Container.Bind<T>().AsSingle().NonLazy();
		}
		
		/// <summary>
		/// T2 is the contract that consumers ask for, and T1 is the type created for it; the
		/// constraint ensures T1 can be given wherever T2 is requested.
		/// </summary>
		protected void BindSelf<T1, T2>() where T1 : T2
		{
			Container.Bind<T2>().To<T1>().AsSingle().NonLazy();
		}
		
		protected void BindSelf<T>(T instance)
		{
			Container
				.Bind<T>()
				.FromInstance(instance)
				.AsSingle()
				.NonLazy();
		}
		
		protected void BindMono<T>() where T : MonoBehaviour
		{
			Container
				.BindInterfacesAndSelfTo<T>()
				.FromNewComponentOnNewGameObject()
				.WithGameObjectName(typeof(T).Name)
				.AsSingle()
				.NonLazy();
		}

		protected void BindMonoSelf<T>() where T : MonoBehaviour
		{
			Container
				.Bind<T>()
				.FromNewComponentOnNewGameObject()
				.WithGameObjectName(typeof(T).Name)
				.AsSingle()
				.NonLazy();
		}
		
		protected void BindMonoPrefab<T>(T prefab) where T : MonoBehaviour
		{
			Container
				.BindInterfacesAndSelfTo<T>()
				.FromComponentInNewPrefab(prefab)
				.WithGameObjectName(typeof(T).Name)
				.AsSingle()
				.NonLazy();
		}
		
		protected void BindMonoPrefabSelf<T>(T prefab) where T : MonoBehaviour
		{
			Container
				.Bind<T>()
				.FromComponentInNewPrefab(prefab)
				.WithGameObjectName(typeof(T).Name)
				.AsSingle()
				.NonLazy();
		}
		
		/// <summary>
		/// prefabName is a path under a Resources folder, because Zenject loads this prefab through
		/// Resources.
		/// </summary>
		protected void BindMonoResource<T>(string prefabName) where T : MonoBehaviour
		{
			Container
				.BindInterfacesAndSelfTo<T>()
				.FromComponentInNewPrefabResource(prefabName)
				.WithGameObjectName(typeof(T).Name)
				.AsSingle()
				.NonLazy();
		}

		protected void BindMonoResourceSelf<T>(string prefabName) where T : MonoBehaviour
		{
			Container
				.Bind<T>()
				.FromComponentInNewPrefabResource(prefabName)
				.WithGameObjectName(typeof(T).Name)
				.AsSingle()
				.NonLazy();
		}
	}
}
