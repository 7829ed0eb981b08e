/*
 * Gives the ship a timed burst of movement and turning when asked to, then refuses further bursts
 * until a cooldown has passed. Five serialized parameters are appended to the base parameter list
 * and read back through read-only properties. ModuleUpdate counts the remaining cooldown down each
 * frame. TryToActivate checks that cooldown together with the caller's angle against the dead
 * cone, calls Ship.AddBurnerBoost, and restarts the cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class AfterBurner : Module
    {
        [SerializeField]
        private global::Modules.ModuleParameter _cooldown = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.Cooldown);
        [SerializeField]
        private global::Modules.ModuleParameter _duration = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.Duration);
        [SerializeField]
        private global::Modules.ModuleParameter _deadcone = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.Deadcone);
        [SerializeField]
        private global::Modules.ModuleParameter _turnBoost = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.TurnBoost);
        [SerializeField]
        private global::Modules.ModuleParameter _movementBoost = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.MovementBoost);

        /// <summary>
        /// Seconds left before another activation is allowed. It starts at zero, so the first
        /// qualifying call fires. It may end slightly below zero, and that still counts as ready.
        /// </summary>
        private float m_remainingCd;

        protected override List<global::Modules.ModuleParameter> GetListOfParameters()
        {
            var list = base.GetListOfParameters();
            list.AddRange(new global::Modules.ModuleParameter[] { _cooldown, _duration, _deadcone, _turnBoost, _movementBoost });
            return list;
        }

        public float Cooldown { get { return _cooldown.Value; } }
        public float Duration { get { return _duration.Value; } }
        public float Deadcone { get { return _deadcone.Value; } }
        public float TurnBoost { get { return _turnBoost.Value; } }
        public float MovementBoost { get { return _movementBoost.Value; } }

        public override UI.ModuleInfo.ParametersDataProviders.IParametersDataProvider CreateParametersDataProvider()
        {
            return new UI.ModuleInfo.ParametersDataProviders.AfterBurnerParametersDataProvider(this, base.CreateParametersDataProvider());
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();

            // The countdown stops once the cooldown is over, so the value stays just at or below
            // zero instead of falling further each frame.
            if (m_remainingCd > 0f)
            {
                m_remainingCd -= Time.deltaTime;
            }
        }

        public void TryToActivate(float angle)
        {
            // Both conditions must hold: the cooldown has expired and the angle is strictly
            // greater than Deadcone. With Deadcone 15, an angle of 15 does nothing and 16
            // triggers. The angle is compared as given, with no absolute value taken.
            if (m_remainingCd <= 0f && angle > Deadcone)
            {
                Ship.AddBurnerBoost(MovementBoost, TurnBoost, Duration);
                // The cooldown restarts as soon as the boost is granted. With Cooldown 5, the next
                // activation becomes possible after about 5 seconds of ModuleUpdate calls.
                m_remainingCd = Cooldown;
            }
        }
    }
}
