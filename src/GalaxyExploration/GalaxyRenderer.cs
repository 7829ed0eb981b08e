/*
 * Shows one galaxy model per coordinates type under a shared root. Each type's prefab is
 * instantiated the first time that type is rendered, and later calls only toggle which instance is
 * active. Callers register through Render and unregister through StopRender. Galaxies are hidden
 * only when no caller is left.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace GalaxyExploration
{
	public class GalaxyRenderer : MonoBehaviour
	{
		private readonly Dictionary<GalacticCoordinatesType, GameObject> _instantiatedGalaxies = new Dictionary<GalacticCoordinatesType, GameObject>();

		/// <summary>
		/// Destroyed Unity objects compare equal to null, so RemoveDestroyedCallers drops callers
		/// that were destroyed without calling StopRender.
		/// </summary>
		private readonly HashSet<UnityEngine.Object> _callers = new HashSet<UnityEngine.Object>();

		[SerializeField]
		private Transform _galaxyRoot;
		[Inject]
		private GalaxyExplorationService _galaxyExplorationService;

		public void Render([NotNull] UnityEngine.Object caller, [NotNull] GalacticCoordinatesSettings settings)
		{
			if (caller == null)
			{
				throw new ArgumentNullException(nameof(caller), "GalaxyRenderer.Render requested by null object!");
			}

			RemoveDestroyedCallers();

			_callers.Add(caller);

			// For a known type, only that instance is activated. For a new type, all existing
			// instances are hidden before the new one is created.
			if (_instantiatedGalaxies.ContainsKey(settings.Type))
			{
				foreach (var item in _instantiatedGalaxies)
				{
					item.Value.SetActive(item.Key == settings.Type);
				}
			}
			else
			{
				foreach (var item in _instantiatedGalaxies.Values)
				{
					item.SetActive(false);
				}

				_instantiatedGalaxies[settings.Type] = AddGalaxy(settings);
			}
		}

		public void StopRender([CanBeNull] UnityEngine.Object caller)
		{
			RemoveDestroyedCallers();

			// A null or unregistered caller removes nothing but still runs the empty check.
			_callers.Remove(caller);

			if (_callers.Count == 0)
			{
				InternalStopRender();
			}
		}

		private void RemoveDestroyedCallers()
		{
			_callers.RemoveWhere(x => x == null);
		}

		private void InternalStopRender()
		{
			foreach (var item in _instantiatedGalaxies.Values)
			{
				item.SetActive(false);
			}
		}

		private GameObject AddGalaxy(GalacticCoordinatesSettings settings)
		{
			return Instantiate(_galaxyExplorationService.GetGalaxyModel(settings), _galaxyRoot);
		}
	}
}
