/*
 * Homing missile moved by a Rigidbody2D. Each frame it accelerates toward its target, or straight
 * ahead without one, with a small random jitter. It turns its tip along the velocity, drags a
 * smoke effect from EffectManager with it, and explodes when its alive time runs out. When it hits
 * a ship, it pushes that ship along its own velocity.
 */
using Effects;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    public class Missile : ExplodingProjectile
    {
        [SerializeField]
        private ParticleEffect m_smokeEffectPrefab;
        [SerializeField]
        private Rigidbody2D m_rigidbody;

        private float m_acceleration;
        private float m_flightJitter = 0.05f;
        private ParticleEffect m_smokeEffect;

        protected override void OnDisableInternal()
        {
            // The emitters are stopped and rewound on disable, but the smoke effect reference is
            // kept.
            if (m_smokeEffect != null)
            {
                var emitters = m_smokeEffect.GetComponents<ParticleSystem>().ToList();
                emitters.AddRange(m_smokeEffect.GetComponentsInChildren<ParticleSystem>());
                foreach (var emitter in emitters)
                {
                    emitter.Stop();
                    emitter.time = 0;
                }
            }
        }

        protected override void OnEnableInternal()
        {
            StartCoroutine(StartEmittersLater());
        }

        private IEnumerator StartEmittersLater()
        {
            // The smoke effect is spawned and its emitters are restarted only at the end of the
            // frame in which the missile was enabled.
            yield return new WaitForEndOfFrame();

            // Each enable stores a freshly spawned smoke effect in m_smokeEffect.
            m_smokeEffect = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_smokeEffectPrefab, transform.position);
            if (m_smokeEffect != null)
            {
                var emitters = m_smokeEffect.GetComponents<ParticleSystem>().ToList();
                emitters.AddRange(m_smokeEffect.GetComponentsInChildren<ParticleSystem>());

                m_smokeEffect.transform.position = transform.position;
                m_smokeEffect.transform.rotation = transform.rotation;

                foreach (var emitter in emitters)
                {
                    emitter.gameObject.SetActive(true);
                    emitter.time = 0;
                    emitter.Clear(true);
                    emitter.Play();
                }
            }
        }

        private void Update()
        {
            // Update also spawns a smoke effect whenever none is held.
            if (m_smokeEffect == null)
            {
                m_smokeEffect = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_smokeEffectPrefab,
                    transform.position);
            }

            if (m_smokeEffect != null)
            {
                // Resetting the lifetime every frame keeps the smoke alive while the missile
                // flies. Explode resets it once more.
                m_smokeEffect.ResetLifetime();

                m_smokeEffect.transform.position = transform.position;
                m_smokeEffect.transform.rotation = transform.rotation;
            }

            // Just steering navigation.
            Vector2 direction = (m_target != null ? (m_target.transform.position - transform.position).normalized : transform.up.normalized);
            // The direction is rotated by a random angle within plus or minus m_flightJitter
            // degrees, which defaults to 0.05.
            direction = Quaternion.Euler(0, 0, Random.Range(-m_flightJitter, m_flightJitter)) * direction;

            // Just acceleration, no inertia or something like that.
            var acceleration = direction.normalized * m_acceleration * Time.deltaTime;
            // Velocity grows by acceleration times deltaTime and is never capped. For example,
            // acceleration 20 at a 0.02 s frame adds 0.4.
            m_rigidbody.velocity += acceleration;

            // The missile points with its tip forward.
            var velocity = GetComponent<Rigidbody2D>().velocity;
            float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
            // Atan2 measures from the +x axis while the missile faces +y, hence the -90. A
            // velocity of (0,1) gives 90, which becomes a rotation of 0.
            transform.rotation = Quaternion.Euler(0, 0, angle - 90);

            m_aliveTime -= Time.deltaTime;

            if (m_aliveTime < 0)
            {
                Explode();
            }
        }

        protected override void Impact(Ship target)
        {
            base.Impact(target);

            // The push follows the missile's own velocity direction, scaled by values the spawner
            // set.
            var force = m_rigidbody.velocity.normalized * m_explosionForce;
            var push = m_rigidbody.velocity.normalized * m_explosionPush;
            target.Impact(force, push, transform.position);
        }

        public override void Explode()
        {
            if (m_smokeEffect)
            {
                m_smokeEffect.ResetLifetime();
            }

            base.Explode();
        }

        public float acceleration { set { m_acceleration = value; } }
        public float flightJitter { set { m_flightJitter = value; } }
    }
}
