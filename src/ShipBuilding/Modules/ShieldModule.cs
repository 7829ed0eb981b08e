/*
 * Ship module that owns an EnergyShield and keeps the shield in step with itself. At Start it
 * scales the shield by the radius parameter and hands it the absorb, regeneration, delay and armor
 * stats. Side changes and horizontal flips are passed on to the shield. The shield's powered and
 * active state follows IsEnabled: StartBattle sets it outright, and after that the module pushes
 * it only when IsEnabled differs from m_functional.
 */
using System.Collections.Generic;
using Data.Modules;
using Modules;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class ShieldModule : Module
    {
        [SerializeField] private ModuleParameter _shieldRadius = new ModuleParameter(ModuleParameterType.ShieldRadius);
        [SerializeField] private ModuleParameter _shieldAbsorb = new ModuleParameter(ModuleParameterType.ShieldAbsorb);
        [SerializeField] private ModuleParameter _shieldMaxRegen = new ModuleParameter(ModuleParameterType.ShieldMaxRegen);
        [SerializeField] private ModuleParameter _shieldRegenSpeed = new ModuleParameter(ModuleParameterType.ShieldRegenSpeed);
            
        [SerializeField] private float m_regenDelay;
        [SerializeField] private float m_shieldPlacementFlash;
        [SerializeField] private int m_shieldArmor;
        [SerializeField] private EnergyShield m_shield;

        [SerializeField] private float m_explosiveDmgMultiplier = 1;

        /// <summary>
        /// Last enabled state pushed to the shield. It starts true and is compared on every module
        /// update.
        /// </summary>
        private bool m_functional = true;

        private void Start()
        {
            // Multiplies the shield's existing scale, so radius 2 on a scale of 1.5 gives 3.
            m_shield.transform.localScale *= ShieldRadius;
            m_shield.SetShieldStats(ShieldAbsorb, ShieldMaxRegen, ShieldRegenSpeed, m_regenDelay, m_shieldArmor);
            m_shield.ExplosiveDmgMultiplier = m_explosiveDmgMultiplier;
        }

        protected override List<ModuleParameter> GetListOfParameters()
        {
            var moduleParameters = base.GetListOfParameters();
            moduleParameters.AddRange(new []
            {
                _shieldRadius,
                _shieldAbsorb,
                _shieldMaxRegen,
                _shieldRegenSpeed
            });
            return moduleParameters;
        }

        public override IParametersDataProvider CreateParametersDataProvider()
        {
            return new ShieldModuleParametersDataProvider(this, base.CreateParametersDataProvider());
        }

        public override void SetSide(int value)
        {
            base.SetSide(value);
            m_shield.SetSide(value);
        }

        public override void OnModulePlaced(bool isManual)
        {
            base.OnModulePlaced(isManual);
            // Only manual placement flashes the shield.
            if (isManual)
            {
                m_shield.Flash(m_shieldPlacementFlash);
            }
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();
            // The shield is updated only when IsEnabled changes, not on every frame.
            if (IsEnabled != m_functional)
            {
                m_functional = IsEnabled;
                m_shield.Powered = IsEnabled;
                m_shield.ShieldActive(IsEnabled);
            }
        }

        internal override void Flip(int multi) {
            base.Flip(multi);
            var trans = m_shield.transform;
            var localScale = trans.localScale;
            // A multi of -1 mirrors the shield along x, and 1 leaves it unchanged.
            localScale.x *= multi;
            trans.localScale = localScale;
        }

        public override void StartBattle(List<Ship> enemies) {
            base.StartBattle(enemies);
            // Pushes the state without comparing it to m_functional, so the shield starts each
            // battle matching IsEnabled.
            m_functional = IsEnabled;
            m_shield.Powered = IsEnabled;
            m_shield.ShieldActive(IsEnabled);
            m_shield.StartBattle();
        }

        public float ShieldRadius => _shieldRadius.Value;
        /// <summary>
        /// Square of the radius, e.g. radius 3 gives 9.
        /// </summary>
        public float SqrRadius => ShieldRadius * ShieldRadius;
        public float ShieldAbsorb => _shieldAbsorb.Value;
        public float ShieldMaxRegen => _shieldMaxRegen.Value;
        public float ShieldRegenSpeed => _shieldRegenSpeed.Value;
        public EnergyShield Shield => m_shield;
    }
}
