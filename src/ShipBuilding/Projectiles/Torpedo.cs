/*
 * Torpedo moving at constant speed that turns toward its target at a limited rate. It drags a
 * smoke effect spawned by EffectManager and explodes when its alive time runs out. Unlike Missile,
 * it moves its transform directly rather than through a rigidbody.
 */
using Effects;
using System.Collections;
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    public class Torpedo : ExplodingProjectile
    {
        [SerializeField]
        protected ParticleEffect m_smokeEffectPrefab;

        private float _speed;
        private float _turningSpeed = 0.05f;
        private ParticleEffect _smokeEffect;
        private Transform _transform;

        private void Awake()
        {
            // The transform is cached once and used for movement and for placing the smoke effect.
            _transform = GetComponent<Transform>();
        }

        protected override void OnEnableInternal()
        {
            StartCoroutine(StartEmittersLater());
        }

        protected override void OnDisableInternal()
        {
            // The emitters are stopped and rewound on disable, but the smoke effect reference is
            // kept.
            if (_smokeEffect != null)
            {
                var emitters = _smokeEffect.GetComponentsInChildren<ParticleSystem>();
                foreach (var emitter in emitters)
                {
                    emitter.Stop();
                    emitter.time = 0;
                }
            }
        }

        private IEnumerator StartEmittersLater()
        {
            // The smoke effect is spawned and its emitters are restarted only at the end of the
            // frame in which the torpedo was enabled.
            yield return new WaitForEndOfFrame();

            _smokeEffect = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_smokeEffectPrefab, _transform.position);
            if (_smokeEffect != null)
            {
                var emitters = _smokeEffect.GetComponentsInChildren<ParticleSystem>();

                _smokeEffect.Transform.position = _transform.position;
                _smokeEffect.Transform.rotation = _transform.rotation;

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
            if (_smokeEffect == null)
            {
                _smokeEffect = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_smokeEffectPrefab, _transform.position);
            }
            if (_smokeEffect != null)
            {
                // Resetting the lifetime every frame keeps the smoke alive for the torpedo's whole
                // flight.
                _smokeEffect.ResetLifetime();
                _smokeEffect.Transform.position = _transform.position;
                _smokeEffect.Transform.rotation = _transform.rotation;
            }

            if (m_target != null)
            {
                float deltaAngle = Utils.MathUtil.RelativeAngle(gameObject, m_target.gameObject);
                // The clamped value is multiplied by deltaTime, so _turningSpeed caps the turn in
                // degrees per second. With _turningSpeed 90 and a 120° difference, a 0.02 s frame
                // turns 1.8°.
                deltaAngle = Mathf.Clamp(deltaAngle, -_turningSpeed, _turningSpeed);
                _transform.Rotate(new Vector3(0, 0, deltaAngle * Time.deltaTime));
            }
            // Forward motion along transform.up at _speed units per second continues whether or
            // not the torpedo is turning.
            _transform.position += transform.up * _speed * Time.deltaTime;

            m_aliveTime -= Time.deltaTime;

            // When the countdown passes zero, the torpedo explodes even if it has hit nothing.
            if (m_aliveTime < 0)
            {
                Explode();
            }
        }

        public override void Explode()
        {
            if (_smokeEffect)
            {
                _smokeEffect.ResetLifetime();
            }

            base.Explode();
        }

        public float speed { set { _speed = value; } }
        public float turningSpeed { set { _turningSpeed = value; } }
    }
}
