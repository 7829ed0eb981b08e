/*
 * A gun module whose shot drops a series of mines one after another. Shoot only arms the sequence
 * and sets TimeToNextAttack to float.MaxValue. ModuleUpdate then takes a mine from the projectile
 * cache every m_deployDelay seconds, places it at the launcher and copies this module's side,
 * damage and mine parameters into it. After MineCount mines, it restores the randomized attack
 * time.
 */
using System.Collections.Generic;
using Modules;
using ShipBuilding.Projectiles;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;
using Zenject;

namespace ShipBuilding.Modules
{
	public class MineLauncher : Gun
	{
		[SerializeField] private ModuleParameter _mineCount = new ModuleParameter(Data.Modules.ModuleParameterType.MineCount);
		[SerializeField] private ModuleParameter _mineLifetime = new ModuleParameter(Data.Modules.ModuleParameterType.MineLifetime);
		[SerializeField] private ModuleParameter _mineExplosionRadius = new ModuleParameter(Data.Modules.ModuleParameterType.MineExplosionRadius);
		/// <summary>
		/// Seconds between two consecutive mines of one sequence.
		/// </summary>
		[SerializeField] private float m_deployDelay;
		[SerializeField] private float m_mineExplosionForce;
		[SerializeField] private float m_mineSameModuleDamageMultiplier;

		[SerializeField] private Mine m_minePrefab;

		private bool m_deploying;
		private int m_deployedCount;
		private float m_deployTimer;

		public float MineExplosionRadius => _mineExplosionRadius.Value;
		public int MineCount => (int) _mineCount.Value;
		public float MineLifetime => _mineLifetime.Value;
		public float MineExplosionForce
		{
			get => m_mineExplosionForce;
			set => m_mineExplosionForce = value;
		}

		public override IParametersDataProvider CreateParametersDataProvider()
		{
			return new MineLauncherParametersDataProvider(this, base.CreateParametersDataProvider());
		}

		protected override List<ModuleParameter> GetListOfParameters()
		{
			var parameters = base.GetListOfParameters();
			parameters.AddRange(new[]
			{
				_mineCount,     
				_mineLifetime,
				_mineExplosionRadius
			});
			return parameters;
		}

		protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
		{
			m_deploying = true;
			m_deployedCount = 0;
			// The attack timer is parked at float.MaxValue until the last mine is dropped.
			TimeToNextAttack = float.MaxValue;
		}

		protected override void ModuleUpdate()
		{
			base.ModuleUpdate();

			// The timer keeps falling between sequences, so the first mine of a sequence drops on
			// the first update after Shoot once the delay has passed; with delay 0.5 and count 3,
			// mines drop about 0.5 seconds apart.
			m_deployTimer -= Time.deltaTime;

			if (m_deploying && m_deployTimer < 0)
			{
				BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.Channel.SoundEffectsShoot, m_shootSounds, 0f);
				m_deployTimer = m_deployDelay;

				Mine mine = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_minePrefab) as Mine;
				mine.SetSide(Side);
				mine.lifetime = MineLifetime;
				mine.aliveTime = MineLifetime;
				mine.damage = Damage;
				mine.explosionRadius = MineExplosionRadius;
				mine.explosionForce = m_mineExplosionForce;
				mine.transform.position = Transform.position;
				mine.sameModuleDamageMultiplier = m_mineSameModuleDamageMultiplier;
				mine.owner = this;

				m_deployedCount++;

				// The check runs after a mine is placed, so a MineCount of 0 or less still drops
				// one mine.
				if (m_deployedCount >= MineCount)
				{
					m_deploying = false;
					TimeToNextAttack = RandomizedAttackTime;
				}
			}
		}
	}
}
