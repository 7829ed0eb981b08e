/*
 * Hitscan weapon. On each update while enabled, it counts down an attack timer and, once the timer
 * expires, fires at the first enemy inside the fire cone and range. Normal mode tries to fire
 * every frame. Burst mode alternates between waiting BurstDelay and firing up to BurstFireCount
 * shots. Shoot plays a sound, recoils the own ship, resets the timer, and casts a ray along a
 * spread-jittered direction. It damages and pushes the first hit ship, or damages a shield or
 * scrap, when that object's side differs. A projectile visual is spawned to the hit point or to
 * full range. The affected-area visual is created lazily on first access.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
    /// <summary>
    /// Gun module (weapon) - offensive module which shoots at enemy ships.
    /// </summary>
    public class Gun : Module
    {
        /// <summary>
        /// Clips handed to AudioManager on each shot, with a pitch offset drawn from plus or minus
        /// m_shootRandomPitch.
        /// </summary>
        [SerializeField]
        protected List<AudioClip> m_shootSounds = new List<AudioClip>();
        [SerializeField]
        private global::Modules.ModuleParameter _damage = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.Damage);
        [SerializeField]
        private global::Modules.ModuleParameter _attackSpeed = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.AttackSpeed);
        [SerializeField]
        private global::Modules.ModuleParameter _fireCone = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.FireCone);
        [SerializeField]
        private global::Modules.ModuleParameter _shootSpread = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.ShootSpread);
        [SerializeField]
        private global::Modules.ModuleParameter _range = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.Range);
        [SerializeField]
        private global::Modules.ModuleParameter _impactForce = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.ImpactForce);
        [SerializeField]
        private global::Modules.ModuleParameter _impactPush = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.ImpactPush);
        [SerializeField]
        private global::Modules.ModuleParameter _recoilForce = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.RecoilForce);
        [SerializeField]
        private global::Modules.ModuleParameter _recoilPush = new global::Modules.ModuleParameter(Data.Modules.ModuleParameterType.RecoilPush);
        /// <summary>
        /// Fraction of AttackSpeed used to jitter each attack interval. With 0.1, each interval
        /// varies by up to 10% either way.
        /// </summary>
        [SerializeField]
        protected float m_randomMultiplier = .1f;
        [SerializeField]
        private float m_shootRandomPitch = .05f;

        [SerializeField]
        protected FireMode m_fireMode;

        [SerializeField]
        protected float m_burstDelay;

        [SerializeField]
        protected ProjectileEffect m_projectilePrefab;

        /// <summary>
        /// Seconds until the gun may fire. TryToFire subtracts deltaTime only when it is called, so
        /// in burst mode this timer pauses while the gun waits between bursts.
        /// </summary>
        protected float TimeToNextAttack;

        /// <summary>
        /// A one-element buffer, so RaycastNonAlloc reports only the nearest hit and allocates
        /// nothing per shot.
        /// </summary>
        private readonly RaycastHit2D[] _results = new RaycastHit2D[1];

        /// <summary>
        /// Countdown of the wait between bursts. It starts at zero, so in burst mode the first
        /// burst begins on the first enabled update.
        /// </summary>
        private float _timeToBurst;

        [SerializeField]
        private int m_burstFireCount;

        /// <summary>
        /// True while a burst is in progress. _burstFires counts the shots fired in the current
        /// burst.
        /// </summary>
        private bool _burstFiring;
        private int _burstFires;
        private AffectedArea _affectedArea;

        /// <summary>
        /// Returns the instance of affected area assigned to this module.
        /// When there isn't any instantiated, new area is instantiated from the prefab and returned.
        /// </summary>
        private AffectedArea AffectedArea
        {
            get
            {
                // The area is built on first access. Unity's overloaded null check also treats a
                // destroyed area as null, so a destroyed area is rebuilt on the next access.
                if (_affectedArea == null)
                {
                    _affectedArea = Instantiate(GetAffectedAreaPrefab());
                    // Parenting without keeping world position, then resetting local position and
                    // scale, places the area on the gun's pivot at the gun's own scale.
                    _affectedArea.transform.SetParent(transform, false);
                    _affectedArea.transform.localPosition = Vector3.zero;
                    _affectedArea.transform.localScale = Vector3.one;  
                    // Cone and range are read only here, so an area that already exists keeps the
                    // values it had when it was created.
                    _affectedArea.SetProperties(FireCone, 0f, Range);
                    // A new area starts hidden until EnableAffectedArea(true) is called.
                    _affectedArea.SetEnabled(false);
                }

                return _affectedArea;
            }
        }

        public override UI.ModuleInfo.ParametersDataProviders.IParametersDataProvider CreateParametersDataProvider()
        {
            return new UI.ModuleInfo.ParametersDataProviders.GunParametersDataProvider(this, base.CreateParametersDataProvider());
        }

        private static readonly string ResourcesPath = "AffectedAreas/";

        #region Fire cone images

        private AffectedArea GetAffectedAreaPrefab()
        {
            // Missile maps to the rocket area and Energy to the laser area. Every other category
            // falls back to the ballistic area. The prefab is loaded from Resources each time an
            // area is created.
            switch (m_category)
            {
                case ModuleCategories.Missile:
                    return Resources.Load<AffectedArea>(ResourcesPath + "RocketAffectedArea");
                case ModuleCategories.Energy:
                    return Resources.Load<AffectedArea>(ResourcesPath + "LaserAffectedArea");
                default:
                    return Resources.Load<AffectedArea>(ResourcesPath + "BallisticAffectedArea");
            }
        }

        /// <summary>
        /// Enables / disables the affected area.
        /// </summary>
        public void EnableAffectedArea(bool enable)
        {
            // Going through the property means even disabling or querying the area creates it if
            // it does not exist yet.
            AffectedArea.SetEnabled(enable);
        }

        /// <summary>
        /// Returns true when the affected area is active.
        /// </summary>
        public bool IsAffectedAreaEnabled()
        {
            return AffectedArea.IsEnabled();
        }

        #endregion

        public override void StartBattle(List<Ship> enemies)
        {
            base.StartBattle(enemies);

            // Each gun gets its own randomized first delay. With AttackSpeed 2 and multiplier 0.1,
            // the first shot comes between 1.8 and 2.2 seconds after the battle starts.
            TimeToNextAttack = RandomizedAttackTime;
        }

        protected override List<global::Modules.ModuleParameter> GetListOfParameters()
        {
            var list = base.GetListOfParameters();
            // Gun parameters follow the base module's parameters in this fixed order.
            list.AddRange(new global::Modules.ModuleParameter[] { _range, _damage, _attackSpeed, _fireCone, _shootSpread, _recoilPush, _recoilForce, _impactPush, _impactForce });
            return list;
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();

            // While the gun is disabled, neither the attack timer nor the burst timer advances.
            if (IsEnabled)
            {
                switch (m_fireMode)
                {
                    case FireMode.Normal:
                        TryToFire();
                        break;
                    case FireMode.Burst:
                        if (_burstFiring)
                        {
                            // The shot counter is checked before firing, so a burst of 3 needs
                            // three successful TryToFire calls plus one more update to close the
                            // burst. A count of zero closes every burst without a shot. Shots
                            // inside a burst are spaced by the attack timer.
                            if (_burstFires >= m_burstFireCount)
                            {
                                _burstFires = 0;
                                _burstFiring = false;
                            }
                            else if (TryToFire())
                            {
                                _burstFires++;
                            }
                        }
                        else
                        {
                            // _timeToBurst was set to BurstDelay when the previous burst began and
                            // is not decremented during firing. The wait therefore counts from the
                            // end of the previous burst.
                            _timeToBurst -= Time.deltaTime;
                            if (_timeToBurst <= 0)
                            {
                                _timeToBurst = BurstDelay;
                                _burstFiring = true;
                            }
                        }
                        break;
                }
            }
        }

        private bool TryToFire()
        {
            // The timer keeps dropping below zero while no enemy qualifies, so the gun fires on
            // the first frame an enemy enters the cone and range.
            TimeToNextAttack -= Time.deltaTime;
            if (TimeToNextAttack <= 0)
            {
                // Enemies are tested in list order and the loop stops at the first one that
                // qualifies. At most one shot is fired per call.
                for (var i = 0; i < _enemies.Count; i++)
                {
                    var enemy = _enemies[i];

                    if (enemy != null)
                    {
                        Vector2 forward = Transform.up;
                        Vector2 toTarget = enemy.Transform.position - Transform.position;
                        float distanceToTarget = toTarget.magnitude;
                        // Atan2 of the cross and dot products gives the signed angle from forward
                        // to the target in the range -π to π, which the modulo leaves unchanged.
                        // For a gun facing up, forward is (0,1). A target to its right has
                        // toTarget (1,0). The cross product is -1 and the dot product is 0, which
                        // gives -90°.
                        float angle = Mathf.Atan2(forward.x * toTarget.y - toTarget.x * forward.y, forward.x * toTarget.x + forward.y * toTarget.y) % (Mathf.PI * 2); 
                        angle *= Mathf.Rad2Deg;

                        var diff = enemy.Transform.position - Transform.position;
                        // A world-space angle measured from the +x axis. Both angles are passed to
                        // Shoot for overrides, and the base Shoot uses neither.
                        var absoluteAngle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
                        
                        // InRange reflects the last enemy tested and only changes on calls where
                        // the timer has already run out.
                        InRange = FireCone >= Mathf.Abs(angle) && distanceToTarget <= Range;
                        if (InRange)
                        {
                            Shoot(angle, absoluteAngle, enemy);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Expected attack frequency which will be randomized a bit.
        /// </summary>
        protected float RandomizedAttackTime
        {
            get
            {
                // For example, AttackSpeed 2 with multiplier 0.1 yields an interval between 1.8
                // and 2.2 seconds. AttackSpeed is used as seconds between shots, so a larger value
                // fires more slowly.
                return AttackSpeed + AttackSpeed * m_randomMultiplier * Random.Range(-1f, 1f);
            }
        }

        protected virtual void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.Channel.SoundEffectsShoot, m_shootSounds, UnityEngine.Random.Range(-m_shootRandomPitch, m_shootRandomPitch));

            // Shoot towards the attacked target with random shoot spread
            var randomAngle = Random.value * ShootSpread - Random.value * ShootSpread;

            var direction = (enemy.transform.position - Transform.position).normalized;
            direction = Quaternion.Euler(0f, 0f, randomAngle) * direction;

            // The ray tests the enemy's layers plus each of those layers shifted up by two
            // indices, so layer n also adds layer n+2.
            LayerMask mask = enemy.LayerMask;
            mask |= (enemy.LayerMask << 2);

            // Recoil pushes the own ship opposite to the shot direction and is applied at the
            // gun's position before the ray is cast.
            var force = -direction.normalized * RecoilForce;
            var push = -direction.normalized * RecoilPush;
            Ship.Impact(force, push, Transform.position);

            // Every shot restarts the cooldown, whether or not the ray hits anything.
            TimeToNextAttack = RandomizedAttackTime;

            // Only the nearest collider within Range is considered. Anything behind it is
            // unaffected.
            if (Physics2D.RaycastNonAlloc(Transform.position, direction, _results, Range, mask) > 0)
            {
                var result = _results[0];
                if (result.collider != null)
                {
                    // The visual is drawn to the hit point for any hit collider, including one on
                    // this gun's own side.
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, result.point);

                    // This module isn't going to hit anyone that's on the same side.
                    var ship = result.collider.GetComponent<Ship>();
                    if (ship != null)
                    {
                        // A ship on the same side stops the ray without taking damage or being
                        // pushed.
                        if (ship.Side != Side)
                        {
                            // Get the position of the impact
                            var distance = (result.point - (Vector2)Transform.position).magnitude;
                            // Cell lookup uses the shot direction, the hit point and the distance
                            // travelled to that point.
                            IntVector2 transformedPos = ship.GetCellPos(direction, result.point, distance);
                            // This gun is recorded as the last damage source before the damage is
                            // applied.
                            BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
                            ship.DealDamageAt(Damage, transformedPos, false, 0f, false);

                            var impactForce = direction.normalized * ImpactForce;
                            var impactPush = direction.normalized * ImpactPush;
                            ship.Impact(impactForce, impactPush, result.point);
                        }
                    }
                    else
                    {
                        // For a collider that is not a ship, the shield check and the scrap check
                        // run independently, and both can apply.
                        var simpleShield = result.collider.GetComponent<EnergyShield>();
                        if (simpleShield != null && simpleShield.Side != Side)
                        {
                            simpleShield.FlashPosition(result.point);
                            simpleShield.TakeDamage(Damage, false, 0f, false, false);
                        }

                        var scrap = result.collider.GetComponent<Scrap>();
                        if (scrap != null && scrap.side != Side)
                        {
                            scrap.TakeDamage(Damage);
                        }
                    }
                }
            }
            else
            {
                // On a miss, the visual runs to full range along the shot direction and is flagged
                // as having hit nothing.
                var endPosition = Transform.position + direction * Range;
                var projectile = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, endPosition);
                if (projectile != null)
                {
                    projectile.HitSomething = false;
                }
            }
        }

        /// <summary>
        /// Returns whether or not an enemy at certain angle is in fire cone.
        /// </summary>
        public bool InRange
        {
            get;
            private set;
        }

        /// <summary>
        /// Range (meters).
        /// </summary>
        public float Range
        {
            get { return _range.Value; }
        }

        /// <summary>
        /// Damage dealt with each shot.
        /// </summary>
        public float Damage
        {
            // The raw damage is scaled by HpAndDamageMultiplier. For example, 10 with a multiplier
            // of 1.5 deals 15.
            get { return _damage.Value * HpAndDamageMultiplier; }
        }

        /// <summary>
        /// How fast is the gun gonna shot.
        /// </summary>
        public float AttackSpeed
        {
            get { return _attackSpeed.Value; }
        }

        /// <summary>
        /// Maximal angle (degrees) between the gun's forward direction and the target at which the gun fires.
        /// </summary>
        public float FireCone
        {
            get { return _fireCone.Value; }
        }

        /// <summary>
        /// Accurate - 0.5, Inaccurate - 5. 
        /// </summary>
        public float ShootSpread
        {
            get { return _shootSpread.Value; }
        }

        /// <summary>
        /// Module will be pushed back when shot.
        /// </summary>
        public float RecoilPush
        {
            get { return _recoilPush.Value; }
        }

        /// <summary>
        /// Module will receive this force when shot.
        /// </summary>
        public float RecoilForce
        {
            get { return _recoilForce.Value; }
        }

        /// <summary>
        /// Target on impact will be pushed back by this force.
        /// </summary>
        public float ImpactPush
        {
            get { return _impactPush.Value; }
        }

        /// <summary>
        /// Force applied on target.
        /// </summary>
        public float ImpactForce
        {
            get { return _impactForce.Value; }
        }

        public FireMode FireMode
        {
            get { return m_fireMode; }
        }

        /// <summary>
        /// Delay between bursts in burst fire mode.
        /// </summary>
        public float BurstDelay
        {
            get { return m_burstDelay; }
        }

        /// <summary>
        /// When burst fire mode is set to one of the fire modes, this determines how many projectiles
        /// will it launch before stopping.
        /// </summary>
        public int BurstFireCount
        {
            get { return m_burstFireCount; }
        }
    }
}
