/*
 * Supplies module parameter display data: a list meant for the info view, a full list, and visual
 * settings for one parameter type or for every type at once.
 */
using System.Collections.Generic;
using Data.Modules;
using UnityEngine;

namespace UI.ModuleInfo.ParametersDataProviders
{
	public interface IParametersDataProvider
	{
		/// <summary>
		/// Returns the parameters listed for the info view, which may be a subset of the full list
		/// below.
		/// </summary>
		List<ModuleParameterVisualData> GetInfoParametersData();

		List<ModuleParameterVisualData> GetAllParametersData();

		ModuleParameterVisualSettings GetParameterVisualSettings(ModuleParameterType type);

		Dictionary<ModuleParameterType, ModuleParameterVisualSettings> GetAllVisualSettings();
	}
}
