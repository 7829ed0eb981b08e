/*
 * Fires an instant ballistic shot that passes through targets. The shot is a ray in a randomly
 * spread direction toward the enemy, and every collider it crosses is handled in sorted order. For
 * an enemy ship it finds the entry and exit cells, collects the modules on the grid line between
 * them, and damages them nearest first. After each target the damage loses that target's armour
 * and is scaled by DamageDropOff. Shields and scrap also reduce the damage for later hits. If the
 * ray hits nothing, a tracer is drawn to full range.
 */
using System.Collections.Generic;
using System.Linq;
using Audio;
using ShipBuilding.Projectiles;
using UnityEngine;
using Data.Modules;
using Modules;
using ParameterType = Data.Modules.ModuleParameterType;

namespace ShipBuilding.Modules
{
    public class PiercingBallistic : Gun
    {
        [Tooltip("damage multiplier")]
        [SerializeField] ModuleParameter _damageDropOff = new ModuleParameter(ParameterType.DamageDropOff);

        /// <summary>
        /// Adds the drop-off factor to the base gun parameters, so settings loading and export
        /// include it.
        /// </summary>
        protected override List<ModuleParameter> GetListOfParameters()
        {
            var list = base.GetListOfParameters();
            list.Add(this._damageDropOff);
            return list;
        }

        public float DamageDropOff => this._damageDropOff.Value;

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            AudioManager.Instance.Play(Audio.Channel.SoundEffectsShoot, this.m_shootSounds, 0.0f);
            // The difference of two uniform draws gives an angle in (-ShootSpread, ShootSpread)
            // that clusters near zero. With ShootSpread 10 and draws 0.7 and 0.2 the shot turns 5
            // degrees.
            float spreadAngle = (float)((double)Random.value * (double)this.ShootSpread -
                                (double)Random.value * (double)this.ShootSpread);
            Vector3 toEnemy = (enemy.transform.position - this.Transform.position).normalized;
            Vector3 shotDirection = Quaternion.Euler(0.0f, 0.0f, spreadAngle) * toEnemy;
            LayerMask layerMask = enemy.LayerMask;
            // The ray tests the enemy's layers and also the layers two indices above them.
            var mask = (LayerMask) (layerMask | (int) layerMask << 2);
            List<RaycastHit2D> list = Physics2D.RaycastAll(this.Transform.position, shotDirection,
                this.Range, mask).ToList<RaycastHit2D>();
            // Hits are ordered with ArrayUtil.HitDistanceSort before the damage walk, because
            // remainingDamage shrinks with each target in turn.
            list.Sort(ArrayUtil.HitDistanceSort);
            var recoilForce = -shotDirection.normalized * RecoilForce;
            var recoilPush = -shotDirection.normalized * RecoilPush;
            // Recoil is applied to the firing ship once per shot, opposite to the shot direction,
            // whether or not anything is hit.
            this.Ship.Impact(recoilForce, recoilPush, this.Transform.position);
            if (list.Count > 0)
            {
                // The damage carries over across all hits in the list, so earlier targets weaken
                // the shot for later ones.
                float remainingDamage = this.Damage;
                foreach (RaycastHit2D raycastHit2D in list)
                {
                    // A tracer is spawned for each hit collider, including ones that take no
                    // damage.
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(this.m_projectilePrefab,
                        this.Transform.position, raycastHit2D.point);
                    Ship ship = raycastHit2D.collider.gameObject.GetComponent<Ship>();
                    if ((Object) ship != (Object) null)
                    {
                        if (ship.Side != this.Side)
                        {
                            var impactForce = shotDirection.normalized * ImpactForce;
                            var impactPush = shotDirection.normalized * ImpactPush;
                            ship.Impact(impactForce, impactPush, raycastHit2D.point);
                            Debug.DrawLine(this.Transform.position, raycastHit2D.point, Color.red, 0.5f);
                            IntVector2 entryCell = ship.GetCellPos(raycastHit2D.point);
                            IntVector2 exitCell = IntVector2.zero;
                            // To find the exit cell, a ray is cast backward from one grid-size
                            // length past the entry point. The first hit on this same ship marks
                            // where the shot leaves it.
                            Vector2 exitRayOrigin = raycastHit2D.point + (Vector2) (shotDirection * ship.GridSize.magnitude);
                            foreach (RaycastHit2D exitHit in Physics2D.RaycastAll(exitRayOrigin, -shotDirection))
                            {
                                if ((Object) exitHit.collider != (Object) null &&
                                    (Object) exitHit.collider.gameObject == (Object) ship.gameObject)
                                {
                                    exitCell = ship.GetCellPos(exitHit.point);
                                    Debug.DrawLine(raycastHit2D.point, exitHit.point,
                                        Color.yellow, 0.5f);
                                    break;
                                }
                            }

                            var start = new Vector2(entryCell.x, entryCell.y);
                            var end = new Vector2(exitCell.x, exitCell.y);
                            Debug.DrawLine(this.Transform.position, raycastHit2D.point, Color.red, 0.5f);
                            List<Module> modulesOnLine = ship.GetModulesOnLine(start, end);
                            // Modules are damaged nearest the gun first. Destroyed modules fail
                            // the check below and are skipped.
                            modulesOnLine.Sort(this.DistanceSort);
                            foreach (Module module in modulesOnLine)
                            {
                                if ((bool) (Object) module)
                                {
                                    BattleManager.Instance.LastDamageDone(this);
                                    // Each module takes the full remaining damage before its
                                    // armour and the drop-off are taken off. With 100 damage,
                                    // Armor 10 and DamageDropOff 0.5 the next module gets 45.
                                    ship.DealDamageToModule(module, remainingDamage, false);
                                    remainingDamage -= module.Armor;
                                    remainingDamage *= this.DamageDropOff;
                                    // Once the carried damage falls below 1 this ship's modules
                                    // are done; the outer loop still goes on to later hits.
                                    if (remainingDamage < 1f)
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        var shield = raycastHit2D.collider.GetComponent<EnergyShield>();
                        if ((Object) shield != (Object) null && shield.Side != this.Side)
                        {
                            shield.FlashPosition(raycastHit2D.point);
                            // A shield absorbs the current damage, then lowers what passes on by
                            // its armour and by the drop-off.
                            shield.TakeDamage(remainingDamage);
                            remainingDamage -= shield.Armor;
                            remainingDamage *= this.DamageDropOff;
                        }

                        Scrap scrap = raycastHit2D.collider.GetComponent<Scrap>();
                        if ((Object) scrap != (Object) null && scrap.side != this.Side)
                        {
                            // Scrap only applies the drop-off, with no armour subtraction.
                            scrap.TakeDamage(remainingDamage);
                            remainingDamage *= this.DamageDropOff;
                        }
                    }
                }
            }
            else
            {
                ProjectileEffect projectileEffect =
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(this.m_projectilePrefab,
                        this.Transform.position, this.Transform.position + shotDirection * this.Range);
                if ((Object) projectileEffect != (Object) null)
                    projectileEffect.HitSomething = false;
            }

            // The cooldown restarts after every shot, hit or miss.
            this.TimeToNextAttack = this.RandomizedAttackTime;
        }

        /// <summary>
        /// Orders modules by squared distance from the gun. Equal distances return 1, not 0.
        /// </summary>
        private int DistanceSort(Module x, Module y)
        {
            var thisPosition = this.Transform.position;
            var xPosition = x.Transform.position;
            var yPosition = y.Transform.position;
            if ((thisPosition - xPosition).sqrMagnitude < (thisPosition - yPosition).sqrMagnitude)
                return -1;
            return 1;
        }
    }
}
