/*
 * Shoots down enemy missiles, torpedoes and mines near the module with a random chance per type.
 * Each ModuleUpdate counts down a shot timer. Once the timer is negative, a circle cast on the
 * projectile layer gives up to 16 hits, and the first enemy missile, torpedo or mine among them is
 * engaged. The chance roll decides whether a beam is drawn and the projectile explodes, and the
 * timer resets to ShootDelay either way. Until a target is found the timer stays negative, so the
 * scan repeats every frame.
 */
using System.Collections.Generic;
using Audio;
using ShipBuilding.Projectiles;
using UnityEngine;
using Data.Modules;
using Modules;
using ParameterType = Data.Modules.ModuleParameterType;

namespace ShipBuilding.Modules
{
    public class PointDefense : Module
    {
        /// <summary>
        /// Seconds between engagements, applied after each attempt, whether it hits or misses.
        /// </summary>
        [SerializeField] private ModuleParameter _shootDelay =
            new ModuleParameter(ParameterType.ShootDelay);

        [SerializeField] private ModuleParameter _shootDownChanceMissile =
            new ModuleParameter(ParameterType.MissileChance);

        [SerializeField] private ModuleParameter _shootDownChanceTorpedo =
            new ModuleParameter(ParameterType.TorpedoChance);

        [SerializeField] private ModuleParameter _shootDownChanceMine =
            new ModuleParameter(ParameterType.MineChance);

        [SerializeField] private ModuleParameter _radius = new ModuleParameter(ParameterType.Radius);

        /// <summary>
        /// Counts down in ModuleUpdate; a negative value means the module is ready to fire.
        /// </summary>
        private float m_shootTimer = 0f;
        [SerializeField] LaserEffect m_beamPrefab;
        [SerializeField] AudioClip m_beamSound;
        /// <summary>
        /// Buffer for the cast; the first enemy missile, torpedo or mine among the hits is engaged.
        /// </summary>
        private readonly RaycastHit2D[] _results = new RaycastHit2D[16];
        /// <summary>
        /// Only used for the gizmo colour: true when the last scan found any collider.
        /// </summary>
        bool _isHit;

        /// <summary>
        /// Adds the delay, the three shoot-down chances and the radius to the base list, so
        /// settings loading and export cover them.
        /// </summary>
        protected override List<ModuleParameter> GetListOfParameters()
        {
            var list = base.GetListOfParameters();
            list.AddRange(new ModuleParameter[]
            {
                this._shootDelay,
                this._shootDownChanceMissile,
                this._shootDownChanceTorpedo,
                this._shootDownChanceMine,
                this._radius
            });
            return list;
        }

        public float ShootDelay => _shootDelay.Value;

        public float ShootDownChanceMissile => _shootDownChanceMissile.Value;

        public float ShootDownChanceTorpedo => _shootDownChanceTorpedo.Value;

        public float ShootDownChanceMine => _shootDownChanceMine.Value;

        public float Radius => _radius.Value;

        /// <summary>
        /// Static, so every instance shares it and each Awake sets it again to the same mask.
        /// </summary>
        static int _mask;

        protected override void Awake()
        {
            base.Awake();
            _mask = LayerMask.GetMask("Projectile");
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = this._isHit ? Color.red : Color.blue;
            // Gray while the module is cooling down; otherwise red or blue from the last scan.
            Gizmos.color = this.m_shootTimer < 0f ? Gizmos.color : Color.gray;
            Gizmos.DrawWireSphere(this.Transform.position, this.Radius);
        }

        public override UI.ModuleInfo.ParametersDataProviders.IParametersDataProvider CreateParametersDataProvider()
        {
            // Wraps the base provider, so the module panel shows the general module values as well
            // as the point defense ones.
            return new UI.ModuleInfo.ParametersDataProviders.PointDefenseParametersDataProvider(this,
                base.CreateParametersDataProvider());
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();
            this.m_shootTimer -= Time.deltaTime;
            if (this.m_shootTimer >= 0f)
                return;
            this._isHit = false;
            // A short upward cast with this radius, so only colliders near the module are found.
            // Hits are limited to the buffer size.
            int count = Physics2D.CircleCastNonAlloc(this.Transform.position,
                    this.Radius,
                    Vector2.up, this._results, 0.1f, _mask);
            // With no hits the timer stays negative and the scan runs again next frame.
            if (count <= 0)
                return;
            this._isHit = true;
            ExplodingProjectile target = null;
            for (int i = 0; i < count; i++)
            {
                Collider2D collider = this._results[i].collider;
                if ((Object) collider == (Object) null)
                    continue;
                ExplodingProjectile candidate = collider.GetComponent<ExplodingProjectile>();
                if ((Object) candidate != (Object) null && candidate.side != this.Side &&
                    (candidate is Projectiles.Missile || candidate is Projectiles.Torpedo || candidate is Mine))
                {
                    target = candidate;
                    break;
                }
            }
            // Hits that are not a valid enemy target leave the timer unchanged, so scanning goes
            // on each frame.
            if ((Object) target == (Object) null)
                return;
            switch (target)
            {
                case Projectiles.Missile missile:
                    // Random.value is compared with the chance, so 0.3 succeeds on about three
                    // tries in ten and 0 never does. The timer resets even when the roll fails.
                    if (Random.value < this.ShootDownChanceMissile)
                    {
                        this.ShootBeam(this.Transform.position, missile.transform.position);
                        missile.Explode();
                    }

                    this.m_shootTimer = this.ShootDelay;
                    break;
                case Projectiles.Torpedo torpedo:
                    if (Random.value < this.ShootDownChanceTorpedo)
                    {
                        this.ShootBeam(this.Transform.position, torpedo.transform.position);
                        torpedo.Explode();
                    }

                    this.m_shootTimer = this.ShootDelay;
                    break;
                case Mine mine:
                    if (Random.value < this.ShootDownChanceMine)
                    {
                        this.ShootBeam(this.Transform.position, mine.transform.position);
                        mine.Explode();
                    }

                    this.m_shootTimer = this.ShootDelay;
                    break;
            }
        }

        /// <summary>
        /// The beam is spawned at the module, and SetPoints draws it from start to end; nothing is
        /// drawn if the spawn returns null.
        /// </summary>
        private void ShootBeam(Vector3 start, Vector3 end)
        {
            AudioManager.Instance.Play(Audio.Channel.SoundEffectsLaser, this.m_beamSound,
                Random.Range(-0.1f, 0.1f));
            var laser =
                NonPersistentSingleton<EffectManager>.Instance.Spawn<LaserEffect>(this.m_beamPrefab,
                    this.Transform.position);
            if ((Object) laser != (Object) null)
                laser.SetPoints(start, end);
        }
    }
}
