/*
 * Ship module with one extra parameter, WarpPower, which it appends to the base parameter list and
 * shows through its own parameters data provider.
 */
using System.Collections.Generic;
using Data.Modules;
using Modules;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class WarpEngine : Module
    {
        [SerializeField] private ModuleParameter _warpPower = new ModuleParameter(ModuleParameterType.WarpPower);

        /// <summary>
        /// The parameter value is truncated to an integer, e.g. 2.7 gives 2.
        /// </summary>
        public int WarpPower => (int) _warpPower.Value;

        public override IParametersDataProvider CreateParametersDataProvider()
        {
            return new WarpEngineParametersDataProvider(this, base.CreateParametersDataProvider());
        }

        protected override List<ModuleParameter> GetListOfParameters()
        {
            var moduleParameters = base.GetListOfParameters();
            moduleParameters.Add(_warpPower);
            return moduleParameters;
        }
    }
}
