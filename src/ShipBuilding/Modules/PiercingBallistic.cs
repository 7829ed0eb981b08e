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
    /// <summary>
    /// Gun whose shot passes through several modules in a line, losing armor and a multiplier of
    /// damage at each one.
    /// </summary>
    public class PiercingBallistic : Gun
    {
        [Tooltip("damage multiplier")]
        [SerializeField] ModuleParameter _damageDropOff = new ModuleParameter(ParameterType.DamageDropOff);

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
            // The difference of two uniform draws gives a spread in the range of plus or minus
            // ShootSpread, weighted toward zero.
            float num = (float)((double)Random.value * (double)this.ShootSpread -
                                (double)Random.value * (double)this.ShootSpread);
            Vector3 vector3 = (enemy.transform.position - this.Transform.position).normalized;
            Vector3 p2 = Quaternion.Euler(0.0f, 0.0f, num) * vector3;
            LayerMask layerMask = enemy.LayerMask;
            // Adds the layer two bits above each enemy layer to the cast, so objects on that layer
            // are hit as well as the ship.
            var mask = (LayerMask) (layerMask | (int) layerMask << 2);
            List<RaycastHit2D> list = Physics2D.RaycastAll((Vector2) this.Transform.position, (Vector2) p2,
                this.Range, mask).ToList<RaycastHit2D>();
            // Hits are processed nearest first, so the remaining damage falls off in the order the
            // shot travels.
            list.Sort(new System.Comparison<RaycastHit2D>(ArrayUtil.HitDistanceSort));
            var recoilForce = -p2.normalized * RecoilForce;
            var recoilPush = -p2.normalized * RecoilPush;
            this.Ship.Impact((Vector2) recoilForce, (Vector2) recoilPush, this.Transform.position);
            if (list.Count > 0)
            {
                float num2 = this.Damage;
                foreach (RaycastHit2D raycastHit2D in list)
                {
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(this.m_projectilePrefab,
                        this.Transform.position, (Vector3) raycastHit2D.point);
                    Ship component = raycastHit2D.collider.gameObject.GetComponent<Ship>();
                    if ((Object) component != (Object) null)
                    {
                        if (component.Side != this.Side)
                        {
                            var impactForce = p2.normalized * ImpactForce;
                            var impactPush = p2.normalized * ImpactPush;
                            component.Impact((Vector2) impactForce, (Vector2) impactPush, raycastHit2D.point);
                            Debug.DrawLine(this.Transform.position, (Vector3) raycastHit2D.point, Color.red, 0.5f);
                            IntVector2 cellPos1 = component.GetCellPos(raycastHit2D.point);
                            IntVector2 zero = IntVector2.zero;
                            // Casts back from one grid diagonal beyond the entry point to find
                            // where the shot leaves the ship. If nothing is found, the exit cell
                            // stays at the origin.
                            Vector2 vector2 = raycastHit2D.point + (Vector2) (p2 * component.GridSize.magnitude);
                            foreach (RaycastHit2D raycastHit3 in Physics2D.RaycastAll(vector2, (Vector2) (-p2)))
                            {
                                if ((Object) raycastHit3.collider != (Object) null &&
                                    (Object) raycastHit3.collider.gameObject == (Object) component.gameObject)
                                {
                                    zero = component.GetCellPos(raycastHit3.point);
                                    Debug.DrawLine((Vector3) raycastHit2D.point, (Vector3) raycastHit3.point,
                                        Color.yellow, 0.5f);
                                    break;
                                }
                            }

                            var start = new Vector2((float) cellPos1.x, (float) cellPos1.y);
                            var end = new Vector2((float) zero.x, (float) zero.y);
                            Debug.DrawLine(this.Transform.position, (Vector3) raycastHit2D.point, Color.red, 0.5f);
                            List<Module> modulesOnLine = component.GetModulesOnLine(start, end);
                            // Modules are damaged from nearest to farthest from the gun.
                            modulesOnLine.Sort(new System.Comparison<Module>(this.DistanceSort));
                            foreach (Module x in modulesOnLine)
                            {
                                if ((bool) (Object) x)
                                {
                                    BattleManager.Instance.LastDamageDone(this);
                                    component.DealDamageToModule(x, num2, false);
                                    // Each module absorbs its armor and then the drop-off
                                    // multiplier applies. With 20 damage, armor 5 and drop-off
                                    // 0.5, the next module takes 7.5.
                                    num2 -= x.Armor;
                                    num2 *= this.DamageDropOff;
                                    // The shot stops inside this ship once remaining damage is
                                    // under 1. Damage left over still carries on to the later hits
                                    // in the list.
                                    if ((double) num2 < 1.0)
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        var component2 = raycastHit2D.collider.GetComponent<EnergyShield>();
                        if ((Object) component2 != (Object) null && component2.Side != this.Side)
                        {
                            component2.FlashPosition(raycastHit2D.point);
                            component2.TakeDamage(num2);
                            num2 -= component2.Armor;
                            num2 *= this.DamageDropOff;
                        }

                        Scrap component3 = raycastHit2D.collider.GetComponent<Scrap>();
                        if ((Object) component3 != (Object) null && component3.side != this.Side)
                        {
                            component3.TakeDamage(num2);
                            // Scrap does not subtract armor and only applies the drop-off
                            // multiplier.
                            num2 *= this.DamageDropOff;
                        }
                    }
                }
            }
            else
            {
                ProjectileEffect projectileEffect =
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(this.m_projectilePrefab,
                        this.Transform.position, this.Transform.position + p2 * this.Range);
                if ((Object) projectileEffect != (Object) null)
                    projectileEffect.HitSomething = false;
            }

            // The attack timer is reset whether or not anything was hit.
            this.TimeToNextAttack = this.RandomizedAttackTime;
        }

        /// <summary>
        /// Never returns 0 for equal distances, so the order of equidistant modules is not stable.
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
