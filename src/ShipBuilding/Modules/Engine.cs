/*
 * Holds a ship module's engine power and turn speed parameters, appends them to the base parameter
 * list, exposes their current values, and wraps the base parameters data provider in an
 * engine-specific one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class Engine : Module
    {
        [SerializeField]
        private global::Modules.ModuleParameter _enginePower = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.EnginePower);
        [SerializeField]
        private global::Modules.ModuleParameter _turnSpeed = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.TurnSpeed);

        protected override List<global::Modules.ModuleParameter> GetListOfParameters()
        {
            var list = base.GetListOfParameters();
            // The two engine parameters go after whatever the base module lists, in the order
            // power, then turn speed.
            list.AddRange(new global::Modules.ModuleParameter[] { _enginePower, _turnSpeed });
            return list;
        }

        public float EnginePower { get { return _enginePower.Value; } }
        public float TurnSpeed { get { return _turnSpeed.Value; } }

        public override UI.ModuleInfo.ParametersDataProviders.IParametersDataProvider CreateParametersDataProvider()
        {
            return new UI.ModuleInfo.ParametersDataProviders.EngineParametersDataProvider(this, base.CreateParametersDataProvider());
        }
    }
}
