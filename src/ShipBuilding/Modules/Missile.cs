/*
 * A gun module whose shot launches a volley of missiles aimed at the enemy ship. Shoot plays the
 * shot sound once, then handles each of MissileCount missiles in turn. For each one it picks a
 * launch direction: a spread around the enemy direction for Straight, or any direction for Random.
 * It then pushes the own ship the opposite way as recoil and gets a configured projectile from
 * SpawnProjectile. Finally, Shoot places that projectile at the launcher and sets its starting
 * velocity. After the volley the randomized attack time is set.
 */
using System.Collections.Generic;
using Modules;
using ShipBuilding.Projectiles;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

namespace ShipBuilding.Modules
{
	public class Missile : Gun
	{
		[SerializeField] private ModuleParameter _missileExplosionRadius = new ModuleParameter(Data.Modules.ModuleParameterType.MissileExplosionRadius);
		[SerializeField] private ModuleParameter _missileCount = new ModuleParameter(Data.Modules.ModuleParameterType.MissileCount);
		[SerializeField] private ModuleParameter _missileExplosionForce = new ModuleParameter(Data.Modules.ModuleParameterType.MissileExplosionForce);
		[SerializeField] private ModuleParameter _missileLifetime = new ModuleParameter(Data.Modules.ModuleParameterType.MissileLifeTime);
		[SerializeField] private ModuleParameter _missileSpeed = new ModuleParameter(Data.Modules.ModuleParameterType.MissileSpeed);
		[SerializeField] private ModuleParameter _missileAcceleration = new ModuleParameter(Data.Modules.ModuleParameterType.MissileAcceleration);
		[SerializeField] private ModuleParameter _missileFlightJitter = new ModuleParameter(Data.Modules.ModuleParameterType.MissileFlightJitter);
		/// <summary>
		/// Chooses how each missile's launch direction is spread, as handled in Shoot.
		/// </summary>
		[SerializeField] private ShootTypes m_shootType;        
		/// <summary>
		/// Starting speed written straight into each missile's Rigidbody2D velocity at launch.
		/// </summary>
		[SerializeField] private float m_missileStartSpeed;
		[SerializeField] private float m_missileExplosionPush;
		[SerializeField] private float m_missileSameModuleDamageMultiplier;
		[SerializeField] private ShipBuilding.Projectiles.Missile m_missilePrefab;

		public float MissileExplosionRadius => _missileExplosionRadius.Value;
		public int MissileCount => (int)_missileCount.Value;
		public float MissileExplosionForce => _missileExplosionForce.Value;
		public float MissileLifetime => _missileLifetime.Value;
		public float MissileSpeed => _missileSpeed.Value;
		public float MissileAcceleration => _missileAcceleration.Value;
		public float MissileFlightJitter => _missileFlightJitter.Value;

		public override IParametersDataProvider CreateParametersDataProvider() {
			return new MissileParametersDataProvider(this, base.CreateParametersDataProvider());
		}

		protected override List<ModuleParameter> GetListOfParameters()
		{
			var parameters = base.GetListOfParameters();
			parameters.AddRange(new[]
			{
				_missileExplosionRadius,
				_missileCount,
				_missileExplosionForce,
				_missileLifetime,
				_missileSpeed,
				_missileAcceleration,
				_missileFlightJitter
			});

			return parameters;
		}

		protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy) {
			BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.Channel.SoundEffectsShoot, m_shootSounds, 0f);
			for (int i = 0; i < MissileCount; i++) {
				float launchSpreadAngle = 0f;

				switch (m_shootType) {
					case ShootTypes.Straight:
						// With ShootSpread 15, each missile leaves within 15 degrees of the line
						// to the enemy.
						launchSpreadAngle = Random.Range(-ShootSpread, ShootSpread);
						break;
					case ShootTypes.Random:
						// Random mode ignores the enemy direction and launches at any angle,
						// leaving the missile's target to steer it.
						launchSpreadAngle = Random.Range(-180f, 180f);
						break;
				}

				Quaternion launchRotation = Quaternion.Euler(0, 0, launchSpreadAngle);
				Vector3 shootVector = enemy.transform.position - Transform.position;
				shootVector = launchRotation * shootVector.normalized;
				// Recoil points opposite the launch direction and is applied once per missile, so
				// a volley of four gives four pushes.
				Vector3 impactForceOnShot = -shootVector.normalized * RecoilForce;
				Vector3 impactForceOnParent = -shootVector.normalized * RecoilPush;
				Ship.Impact(impactForceOnShot, impactForceOnParent, Transform.position);

				var missile = SpawnProjectile(enemy);

				missile.transform.position = Transform.position;
				// The initial velocity is set after spawning, so it replaces whatever the cached
				// projectile carried.
				missile.GetComponent<Rigidbody2D>().velocity = shootVector * m_missileStartSpeed;
			}

			TimeToNextAttack = RandomizedAttackTime;
		}

		/// <summary>
		/// Takes a missile from the projectile cache and copies side, target, lifetime, motion,
		/// damage and explosion values into it. Shoot then sets its position and velocity, and
		/// subclasses may override this to spawn a different projectile.
		/// </summary>
		protected virtual ShipBuilding.Projectiles.Missile SpawnProjectile(Ship enemy)
		{
			ShipBuilding.Projectiles.Missile missile = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_missilePrefab) as ShipBuilding.Projectiles.Missile;
			missile.SetSide(Side);
			missile.SetTarget(enemy);
			missile.lifetime = MissileLifetime;
			missile.aliveTime = MissileLifetime;
			missile.acceleration = MissileAcceleration;
			missile.flightJitter = MissileFlightJitter;
			missile.damage = Damage;
			missile.explosionRadius = MissileExplosionRadius;
			missile.explosionForce = MissileExplosionForce;
			missile.explosionPush = m_missileExplosionPush;
			missile.sameModuleDamageMultiplier = m_missileSameModuleDamageMultiplier;
			missile.owner = this;

			return missile;
		}

		public enum ShootTypes {
			Straight,
			Random
		}
	}
}
