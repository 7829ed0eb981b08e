/*
 * Base for module info providers. Each provider registers visual settings per parameter type and
 * builds lists of ModuleParameterVisualData for one module. Providers chain through a parent
 * provider, whose settings are copied in at construction and whose rows come first in every list.
 * Subclasses register their settings in their own constructors, which run after the base
 * constructor has copied the parent's, and override GetParametersDataInternal to choose which
 * parameters are listed and in what order. Each row pairs the module's current value with a
 * comparison value taken from the parent module or from the module's own original value.
 */
using Data.Modules;
using ShipBuilding;
using ShipBuilding.Modules;
using System;
using System.Collections.Generic;
using UnityEngine;
using Module = ShipBuilding.Modules.Module;

namespace UI.ModuleInfo.ParametersDataProviders
{
    public abstract class ParametersDataProvider<T>: IParametersDataProvider where T : Module
    {
        protected const string CellsKey = "%CELLS%";
        protected const string SecKey = "%SEC%";
        protected const string PerSecKey = "%PER_SEC%";
        protected const string ShotsPerSecKey = "%SHOTS_PER_SECOND%";
        protected const string DegreesValueFormat = "{0} °";
        protected const string PercentageValueFormat = "{0} %";

        private readonly T _module;
        private readonly T _parentModule;
        private readonly IParametersDataProvider _parentDataProvider;

        private readonly Dictionary<ModuleParameterType,ModuleParameterVisualSettings> _moduleParameterVisualSettingsList 
                  = new Dictionary<ModuleParameterType, ModuleParameterVisualSettings>();

        protected delegate bool AddParameterCondition(T module);

        protected ParametersDataProvider(T module, IParametersDataProvider parentDataProvider)
        {
            _module = module;
            // This is null when the module has no Parent or when its Parent is not of type T.
            _parentModule = module.Parent as T;
            _parentDataProvider = parentDataProvider;
            
            if (_parentDataProvider != null)
                _moduleParameterVisualSettingsList.AddRangeUnique(parentDataProvider.GetAllVisualSettings());
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a child provider built from this one
        /// reads whatever it holds at that moment.
        /// </summary>
        public Dictionary<ModuleParameterType, ModuleParameterVisualSettings> GetAllVisualSettings()
        {
            return _moduleParameterVisualSettingsList;
        }

        public ModuleParameterVisualSettings GetParameterVisualSettings(ModuleParameterType type)
        {
            // Throws KeyNotFoundException for a type that was neither registered here nor copied
            // from the parent provider.
            return _moduleParameterVisualSettingsList[type];
        }

        public List<ModuleParameterVisualData> GetInfoParametersData()
        {
            // The info list holds the parent's rows, then this provider's rows with the not-zero
            // filter switched on.
            return GetParametersData(dataProvider => dataProvider.GetInfoParametersData(), GetInfoParametersDataInternal);
        }

        public List<ModuleParameterVisualData> GetAllParametersData()
        {
            // The full list calls the virtual GetAllParametersDataInternal, so an override can
            // append rows that the info list never shows.
            return GetParametersData(dataProvider => dataProvider.GetAllParametersData(), GetAllParametersDataInternal);
        }

        protected void AddParameterSettings(ModuleParameterType parameterType, string titleKey, string iconId, string valueFormat = "", string valueUnitsKey = "", bool invertedDiffMeaning = false, bool isSpecific = false, Func<Module, float, float> parameterFormat = null)
        {
            // Dictionary.Add throws if the type is already present, including a type copied from
            // the parent provider's settings, so a type can be registered only once per chain.
            _moduleParameterVisualSettingsList.Add(parameterType, new ModuleParameterVisualSettings(titleKey, iconId, valueFormat, valueUnitsKey, invertedDiffMeaning, isSpecific, parameterFormat));
        }

        private List<ModuleParameterVisualData> GetInfoParametersDataInternal()
        {
            return GetParametersDataInternal(true);
        }
        protected virtual List<ModuleParameterVisualData> GetAllParametersDataInternal()
        {
            return GetParametersDataInternal(false);
        }

        protected virtual List<ModuleParameterVisualData> GetParametersDataInternal(bool notZeroCondition)
        {
            return new List<ModuleParameterVisualData>();
        }

        protected void AddParameterData(List<ModuleParameterVisualData> data,ModuleParameterType type, bool notZeroCondition = false, AddParameterCondition condition = null)
        {
            // An optional predicate on the module can drop the row entirely, as the gun provider
            // does for non-ballistic drop-off.
            if (condition != null && !condition(_module))
                return;

            // A module with a Parent is compared with the parent's original value. A module
            // without one is compared with its own original value.
            var useOriginalValues = _module.Parent != null || type == ModuleParameterType.None;

            var moduleParameter = _module.GetModuleParameter(type);
            var value = moduleParameter?.Value ?? 0;
            
            var parentModuleParameter = _parentModule != null ? _parentModule.GetModuleParameter(type) : null;
            var parentValue = useOriginalValues ? parentModuleParameter?.OriginalValue ?? 0 : parentModuleParameter?.Value ?? 0;

            // The not-zero filter drops a zero row unless a parent module of type T has a non-zero
            // comparison value. For example, value 0 with parent value 5 keeps the row, so the
            // difference still shows.
            if (notZeroCondition && Mathf.Approximately(value, 0))
            {
                if (_parentModule == null || Mathf.Approximately(parentValue, 0))
                    return;
            }
         
            var originalValue = moduleParameter?.OriginalValue ?? 0;
            data.Add(new ModuleParameterVisualData
            {
                Module = _module,
                ParameterType = type,
                Value = value,
                ParentValue = !useOriginalValues ? originalValue : _parentModule != null ? parentValue : default(float?)
            });
        }

        private List<ModuleParameterVisualData> GetParametersData(Func<IParametersDataProvider, List<ModuleParameterVisualData>> providerParametersGetter, Func<List<ModuleParameterVisualData>> internalParametersGetter)
        {
            var data = new List<ModuleParameterVisualData>();
            
            // Parent rows come first. The parent's getter recurses up its own chain, so the rows
            // of the first provider in the chain come before the more specific ones.
            if(_parentDataProvider != null)
                data.AddRange(providerParametersGetter(_parentDataProvider));
            
            data.AddRange(internalParametersGetter());
            return data;
        }
    }
}
