/*
 * Shared behaviour for projectiles that explode on contact or when told to. Trigger contacts with
 * a ship, an energy shield or scrap from another side deal damage and call Explode. Explode plays
 * a sound, spawns an explosion effect, clears the target and deactivates the object. Spawners push
 * values in through setters that are mostly write-only. Subclasses count m_aliveTime down and hook
 * in through Impact, OnEnableInternal and OnDisableInternal. The target's WarpPerformed event and
 * the battle-ended event both clear the target.
 */
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// Base of exploding projectiles such as torpedoes.
    /// </summary>
    public class ExplodingProjectile : Projectile
    {
        [SerializeField]
        private AudioClip m_explosionAudioClip;
        [SerializeField]
        private Effect m_explosionEffect;

        /// <summary>
        /// How long the projectile should fly for before exploding if it hasn't hit anything.
        /// </summary>
        protected float m_lifeTime = 4f;
        protected float m_damage;
        protected float m_explosionForce;
        protected float m_explosionPush;
        protected float m_sameModuleDamageMultiplier;
        /// <summary>
        /// Remaining flight time counted down by subclasses. Its difference from m_lifeTime is the
        /// elapsed flight time.
        /// </summary>
        protected float m_aliveTime;
        protected float m_explosionRadius;
        protected Ship m_target;

        protected virtual void OnTriggerEnter2D(Collider2D coll)
        {
            // Once Explode has deactivated the object, any further trigger callbacks are ignored.
            if (!gameObject.activeSelf)
            {
                return;
            }

            var ship = coll.gameObject.GetComponent<Ship>();
            if (ship && ship.Side != m_side)
            {
                // The elapsed flight time is passed as the distance argument. For example,
                // lifetime 4 with aliveTime 3.5 passes 0.5.
                var transformedPos = ship.GetCellPos(transform.up, transform.position, Mathf.Abs(m_aliveTime - m_lifeTime));
                // We want to look for any module at that position because this projectile is area of effect dealing and
                // we want it to deal damage in the area even if the module which it hit first is destroyed.
                var cell = ship.FindRandomClosestCellWithModule(transformedPos);
                // If no cell with a module is found, the projectile does not explode here and
                // falls through to the shield and scrap checks.
                if (cell != null)
                {
                    BehaviourSingleton<BattleManager>.Instance.LastDamageDone(owner);
                    ship.DealExplosionDamage(m_damage, cell.GridPosition, m_explosionRadius, m_sameModuleDamageMultiplier);
                    Impact(ship);

                    Explode();
                    return;
                }
            }

            // The shield check and the scrap check run independently of each other and of the ship
            // branch above.
            var shield = coll.gameObject.GetComponent<EnergyShield>();
            if (shield && shield.Side != m_side)
            {
                shield.FlashPosition(transform.position);
                shield.TakeDamage(m_damage, false, 0f, false, true);
                Explode();
            }

            var scrap = coll.gameObject.GetComponent<Scrap>();
            if (scrap != null && scrap.side != m_side)
            {
                scrap.TakeDamage(m_damage);
                Explode();
            }
        }

        /// <summary>
        /// Empty by default. It is called only after ship damage has been dealt and before Explode.
        /// </summary>
        protected virtual void Impact(Ship target)
        {
        }

        public virtual void Explode()
        {
            BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.Channel.SoundEffectsExplosion, m_explosionAudioClip, 0f);

            NonPersistentSingleton<EffectManager>.Instance.SpawnExplosion(m_explosionRadius, m_explosionEffect, transform.position);

            // The target is cleared before deactivation, so OnDisable finds it null and does not
            // unsubscribe a second time.
            ResetTarget();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Binds the target to this projectile and creates bunch of watchdogs for the projectile.
        /// </summary>
        public void SetTarget(Ship target)
        {
            // Unsubscribing from the old target first keeps repeated calls from stacking handlers.
            // The battle-ended listener is detached here and reattached only when the new target
            // is not null.
            RemoveEventsListeners();

            m_target = target;

            AddEventsListeners();
        }

        /// <summary>
        /// Removes the target from this projectile and removes all watchdogs.
        /// </summary>
        public void ResetTarget()
        {
            SetTarget(null);
        }

        public float damage { set { m_damage = value; } }
        public float explosionRadius { set { m_explosionRadius = value; } }
        public float explosionForce { set { m_explosionForce = value; } }
        public float explosionPush { set { m_explosionPush = value; } }
        public float lifetime { set { m_lifeTime = value; } }
        public float aliveTime { set { m_aliveTime = value; } }
        /// <summary>
        /// The only value here that can also be read back.
        /// </summary>
        public float sameModuleDamageMultiplier { get { return m_sameModuleDamageMultiplier; } set { m_sameModuleDamageMultiplier = value; } }

        protected virtual void OnEnableInternal()
        {
        }

        protected virtual void OnDisableInternal()
        {
        }

        private void OnEnable()
        {
            // Re-subscribing on enable and unsubscribing on disable keep the warp handler tied to
            // the active state. The battle-ended listener is not touched by these two methods.
            if (m_target != null)
            {
                m_target.WarpPerformed += OnWarpPerformedByEnemy;
            }

            OnEnableInternal();
        }

        private void OnDisable()
        {
            if (m_target != null)
            {
                m_target.WarpPerformed -= OnWarpPerformedByEnemy;
            }

            OnDisableInternal();
        }

        private void OnDestroy()
        {
            // Releases both the warp and the battle-ended subscriptions when the object is
            // destroyed.
            RemoveEventsListeners();
        }

        private void AddEventsListeners()
        {
            if (m_target == null)
            {
                return;
            }

            m_target.WarpPerformed += OnWarpPerformedByEnemy;

            EventManager.Attach<Events.BattleEndedEvent>(OnBattleEnded);
        }

        private void RemoveEventsListeners()
        {
            if (m_target != null)
            {
                m_target.WarpPerformed -= OnWarpPerformedByEnemy;
            }

            EventManager.Detach<Events.BattleEndedEvent>(OnBattleEnded);
        }

        private void OnWarpPerformedByEnemy()
        {
            // A warping target is dropped. Missiles then accelerate straight ahead and torpedoes
            // stop steering.
            ResetTarget();
        }

        private void OnBattleEnded(Events.BattleEndedEvent evt)
        {
            ResetTarget();
        }
    }
}
