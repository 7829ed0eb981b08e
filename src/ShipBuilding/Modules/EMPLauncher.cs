/*
 * Torpedo launcher variant whose projectiles also carry an offline time. It appends that one
 * parameter after the base parameter list and wraps the base data provider in an EMP-specific one.
 * It overrides SpawnProjectile so that every value, including offlineTime, is copied from this
 * module onto an EMPTorpedo taken from the projectile cache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class EMPLauncher : Torpedo
    {
        [SerializeField]
        private global::Modules.ModuleParameter _offlineTime = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.OfflineTime);

        protected override List<global::Modules.ModuleParameter> GetListOfParameters()
        {
            var list = base.GetListOfParameters();
            list.Add(_offlineTime);
            return list;
        }

        public override UI.ModuleInfo.ParametersDataProviders.IParametersDataProvider CreateParametersDataProvider()
        {
            return new UI.ModuleInfo.ParametersDataProviders.EmpLauncherParametersDataProvider(this, base.CreateParametersDataProvider());
        }

        protected override Projectiles.Torpedo SpawnProjectile(Ship enemy)
        {
            // The prefab must spawn an EMPTorpedo. Otherwise the 'as' cast yields null.
            var torpedoProjectile = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_torpedoPrefab, null) as Projectiles.EMPTorpedo;
            torpedoProjectile.SetSide(Side);
            torpedoProjectile.SetTarget(enemy);
            // lifetime and aliveTime both start at TorpedoLifetime. The flight time that
            // ExplodingProjectile derives from their difference therefore begins at zero.
            torpedoProjectile.lifetime = TorpedoLifetime;
            torpedoProjectile.aliveTime = TorpedoLifetime;
            torpedoProjectile.speed = m_torpedoSpeed;
            torpedoProjectile.turningSpeed = m_torpedoTurningSpeed;
            torpedoProjectile.damage = Damage;
            torpedoProjectile.explosionRadius = TorpedoExplosionRadius;
            torpedoProjectile.explosionForce = m_torpedoExplosionForce;
            // offlineTime is the value this launcher adds on top of the ordinary torpedo settings.
            torpedoProjectile.offlineTime = OfflineTime;
            torpedoProjectile.owner = this;

            return torpedoProjectile;
        }

        public float OfflineTime { get { return _offlineTime.Value; } }
    }
}
