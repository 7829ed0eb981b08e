/*
 * Gun that launches homing torpedo projectiles. Each attack plays a shoot sound and spawns
 * TorpedoCount torpedoes from the projectile cache at the module. Each torpedo's heading is the
 * firing angle plus a random offset chosen by m_shootType. SpawnProjectile fills in side, target,
 * lifetime, speed, turning, damage and explosion values from parameters and serialized fields, and
 * subclasses can override it. Speed, turning and explosion force are settable properties, so other
 * code can change them between attacks.
 */
using System.Collections.Generic;
using Data.Modules;
using Modules;
using ShipBuilding.Projectiles;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;
using Audio;

namespace ShipBuilding.Modules
{
    public class Torpedo : Gun
    {
        /// <summary>
        /// Straight adds a small offset within ShootSpread; Random adds up to half a turn either
        /// way.
        /// </summary>
        public enum ShootTypes
        {
            Straight,
            Random
        }

        [SerializeField] private ModuleParameter _torpedoCount = new ModuleParameter(ModuleParameterType.TorpedoCount);
        [SerializeField] private ModuleParameter _torpedoExplosionRadius = new ModuleParameter(ModuleParameterType.TorpedoExplosionRadius);
        [SerializeField] private ModuleParameter _torpedoLifetime = new ModuleParameter(ModuleParameterType.TorpedoLifetime);
        
        [SerializeField] protected ShootTypes m_shootType;
        [SerializeField] protected float m_torpedoExplosionForce = 0;
        [SerializeField] protected ShipBuilding.Projectiles.Torpedo m_torpedoPrefab;
        [SerializeField] protected float m_torpedoSpeed;
        [SerializeField] protected float m_torpedoTurningSpeed;
        /// <summary>
        /// Handed to each torpedo as its same-module damage multiplier.
        /// </summary>
        [SerializeField] private float m_torpedoSameModuleMultiplier;
        
        public override IParametersDataProvider CreateParametersDataProvider()
        {
            return new TorpedoParametersDataProvider(this, base.CreateParametersDataProvider());
        }

        protected override List<ModuleParameter> GetListOfParameters()
        {
            var moduleParameters = base.GetListOfParameters();
            moduleParameters.AddRange(new []
            {
                _torpedoCount, _torpedoExplosionRadius, _torpedoLifetime
            });
            return moduleParameters;
        }

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy )
        {
            BehaviourSingleton<AudioManager>.Instance.Play(Channel.SoundEffectsShoot, m_shootSounds);
            for (int i = 0; i < TorpedoCount; i++)
            {
                // absoluteAngle is not reset per torpedo, so offsets add up: with ShootSpread 5
                // and three torpedoes, the third can be up to 15 degrees from the starting angle.
                switch (m_shootType)
                {
                    case ShootTypes.Straight:
                        absoluteAngle += Random.Range(-ShootSpread, ShootSpread);
                        break;
                    case ShootTypes.Random:
                        absoluteAngle += Random.Range(-180f, 180f);
                        break;
                }

                var part = SpawnProjectile(enemy);
                part.transform.position = Transform.position;
                // The z rotation is the firing angle minus 90 degrees, e.g. an absolute angle of
                // 90 gives 0.
                part.transform.rotation = Quaternion.Euler(0, 0, absoluteAngle - 90);
            }

            // The delay is set once per attack, after all torpedoes are spawned.
            TimeToNextAttack = RandomizedAttackTime;
        }

        protected virtual ShipBuilding.Projectiles.Torpedo SpawnProjectile(Ship enemy)
        {
            var torpedo = (ShipBuilding.Projectiles.Torpedo)NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_torpedoPrefab, null);
            torpedo.SetSide(Side);
            torpedo.SetTarget(enemy);
            // Both lifetime and aliveTime start at TorpedoLifetime.
            torpedo.lifetime = TorpedoLifetime;
            torpedo.aliveTime = TorpedoLifetime;
            torpedo.speed = m_torpedoSpeed;
            torpedo.turningSpeed = m_torpedoTurningSpeed;
            torpedo.damage = Damage;
            torpedo.explosionRadius = TorpedoExplosionRadius;
            // Read through the property, so a value set on TorpedoExplosionForce applies to
            // torpedoes spawned afterwards.
            torpedo.explosionForce = TorpedoExplosionForce;
            torpedo.sameModuleDamageMultiplier = m_torpedoSameModuleMultiplier;
            torpedo.owner = this;
            return torpedo;
        }
        
        public float TorpedoExplosionRadius => _torpedoExplosionRadius.Value;
        /// <summary>
        /// The parameter value is truncated, e.g. 2.9 gives 2 torpedoes.
        /// </summary>
        public int TorpedoCount => (int)_torpedoCount.Value;
        public float TorpedoLifetime => _torpedoLifetime.Value;
        public float TorpedoExplosionForce
        {
            get => m_torpedoExplosionForce;
            set => m_torpedoExplosionForce = value;
        }
        
        public float TorpedoSpeed
        {
            get => m_torpedoSpeed;
            set => m_torpedoSpeed = value;
        }

        public float TorpedoTurnSpeed
        {
            get => m_torpedoTurningSpeed;
            set => m_torpedoTurningSpeed = value;
        }
    }
}
