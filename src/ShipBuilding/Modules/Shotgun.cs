/*
 * Hitscan gun: each attack plays a shoot sound, then casts ShotCount rays toward the target ship.
 * Each ray is turned by a random spread and limited to Range. A ray that hits spawns a tracer to
 * the hit point and damages an opposing ship at the struck cell, an opposing energy shield, or
 * opposing scrap. A miss spawns a tracer to full range that is marked as hitting nothing. The next
 * attack time is then randomized around AttackSpeed.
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
    public class Shotgun : Gun
    {
        [SerializeField] private ModuleParameter _shotCount = new ModuleParameter(ModuleParameterType.ShotCount);
        
        protected override List<ModuleParameter> GetListOfParameters()
        {            
            var moduleParameters = base.GetListOfParameters();
            moduleParameters.Add(_shotCount);
            return moduleParameters;
        }

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy )
        {
            BehaviourSingleton<AudioManager>.Instance.Play(Channel.SoundEffectsShoot, m_shootSounds);
            for (int i = 0; i < ShotCount; i++)
            {
                // Uniform spread, e.g. ShootSpread 8 gives any angle from -8 to 8 degrees.
                var randomSpread = Random.Range(-ShootSpread, ShootSpread);
                //fix direction to point to enemy target
                var direction = (enemy.Transform.position - Transform.position).normalized;

                direction = Quaternion.Euler(0, 0, randomSpread) * direction;
                var layerMask = enemy.LayerMask;
                // The mask also takes in the enemy's layers shifted two layer indices up, so the
                // ray can hit objects on those layers too.
                layerMask |= enemy.LayerMask << 2;
                RaycastHit2D hit = Physics2D.Raycast(Transform.position, direction, Range, layerMask);

                if (hit.collider != null)
                {
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, hit.point); 

                    Ship hitShip = hit.collider.GetComponent<Ship>();
                    if (hitShip != null)
                    {
                        if (hitShip.Side != Side)
                        {
                            // Distance along the ray to the hit. It is passed with the direction
                            // so the ship can find the cell that was struck.
                            var distance = (hit.point - (Vector2) Transform.position).magnitude;
                            var cellPos = hitShip.GetCellPos(direction, hit.point, distance);
                            // Records this gun as the latest damage source before the damage is
                            // dealt.
                            BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
                            hitShip.DealDamageAt(Damage, cellPos);
                        }
                    }
                    else
                    {
                        // A collider that is not a ship is checked for a shield and for scrap
                        // separately, and each component found takes damage on its own.
                        EnergyShield energyShield = hit.collider.GetComponent<EnergyShield>();
                        if (energyShield != null && energyShield.Side != Side)
                        {
                            energyShield.FlashPosition(hit.point);
                            energyShield.TakeDamage(Damage);
                        }

                        Scrap scrap = hit.collider.GetComponent<Scrap>();
                        if (scrap != null && scrap.side != Side)
                        {
                            scrap.TakeDamage(Damage);
                        }
                    }
                }
                else
                {
                    var projectile = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab,
                        Transform.position, Transform.position + direction * Range);
                    if (projectile != null)
                    {
                        // Marks the tracer as a miss.
                        projectile.HitSomething = false;
                    }
                }
            }

            // AttackSpeed is scaled by 1 ± m_randomMultiplier, e.g. AttackSpeed 2 and multiplier
            // 0.25 give a delay between 1.5 and 2.5.
            TimeToNextAttack = AttackSpeed + AttackSpeed * m_randomMultiplier * Random.Range(-1f, 1f);
        }

        /// <summary>
        /// The parameter value is truncated to a whole number of rays.
        /// </summary>
        public int ShotCount => (int) _shotCount.Value;
    }
}
