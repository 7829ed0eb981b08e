/*
 * A gun module whose shot is a beam held over time instead of a single projectile. Shoot aims once
 * with random spread and raycasts to lock onto an enemy ship cell or scrap piece. Each frame,
 * ModuleUpdate calls UpdateShootingCycle, which steers the beam toward that locked transform
 * within the fire cone, raycasts again and deals damage scaled by frame time. The same method
 * draws the beam effect and keeps a looping sound running. The base gun update runs only while no
 * beam is active. When the beam timer runs out, the effect, the target and the loop sound are
 * released.
 */
using System.Collections.Generic;
using Audio;
using Modules;
using UI.ModuleInfo.ParametersDataProviders;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

namespace ShipBuilding.Modules
{
	public class Laser : Gun
	{
		// Serialized
		[SerializeField] private AudioClip m_shootLoopSound;
		[SerializeField] private AudioClip m_shootStopSound;
		/// <summary>
		/// Length of a beam in seconds when the first raycast finds a target; it is also listed
		/// with the gun's parameters.
		/// </summary>
		[SerializeField] private ModuleParameter _maxShootDuration = new ModuleParameter(Data.Modules.ModuleParameterType.MaxShootDuration);
		
		// Shoot
		private float m_shootDuration;
		private bool m_shooting;
		private Vector3 m_shootVector;
		private float m_angleRandom;
		private Transform m_transformToTrack;
		/// <summary>
		/// Turret z rotation from the previous frame, used only when there is no tracked target so
		/// the untargeted beam swings with the turret.
		/// </summary>
		private float m_missAngle;
		private LaserEffect m_beam;
		[SerializeField] private LaserEffect m_beamPrefab;
		/// <summary>
		/// When set, damage is multiplied by m_incrementCurve evaluated at how far the beam has
		/// run, from 0 at the start to 1 at the end.
		/// </summary>
		[SerializeField] private bool m_isIncremental;
		[SerializeField] private AnimationCurve m_incrementCurve;
		
		// Current
		private Ship m_enemy;
		
		// Audio
		private AudioSource m_audioSource;

		public float MaxShootDuration => _maxShootDuration.Value;

		public override IParametersDataProvider CreateParametersDataProvider()
		{
			return new LaserParametersDataProvider(this, base.CreateParametersDataProvider());
		}

		protected override List<ModuleParameter> GetListOfParameters()
		{
			var parameters = base.GetListOfParameters();
			parameters.Add(_maxShootDuration);
			return parameters;
		}

		protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy) {
			BehaviourSingleton<AudioManager>.Instance.Play(Channel.SoundEffectsLaser, m_shootSounds, 0f);

			m_shooting = true;
			m_shootDuration = MaxShootDuration;
			m_enemy = enemy;
			TimeToNextAttack = RandomizedAttackTime;

			// The difference of two uniform values gives an angle in [-ShootSpread, ShootSpread]
			// that favours small offsets; with ShootSpread 10 and draws 0.7 and 0.2 the offset is
			// 5 degrees.
			m_angleRandom = Random.value * ShootSpread - Random.value * ShootSpread;
			m_shootVector = (enemy.transform.position - Transform.position).normalized;
			m_shootVector = Quaternion.Euler(0, 0, m_angleRandom) * m_shootVector;

			// This first raycast reaches only Range, while the per-frame raycast reaches twice
			// that.
			RaycastHit2D hit = Physics2D.Raycast(Transform.position, m_shootVector, Range, enemy.LayerMask);

			if (hit.collider != null) {
				Ship s = hit.collider.gameObject.GetComponent<Ship>();
				if (s != null) {
					if (s.Side != Side) {
						float dist = (hit.point - (Vector2)Transform.position).magnitude;
						IntVector2 cellPosition = s.GetCellPos(m_shootVector, hit.point, dist);
						// Tracking the hit cell's transform keeps the beam on that cell as both
						// ships move.
						m_transformToTrack = s.GetCell(cellPosition).transform;
                        Debug.DrawLine(Transform.position, m_transformToTrack.position, Color.cyan, 0.1f);
                    }
				}
				else
				{
					Scrap scrap = hit.collider.gameObject.GetComponent<Scrap>();
					if (scrap != null && scrap.side != Side)
					{
						m_transformToTrack = scrap.transform;
					}
				}
			}
			// With nothing locked, the beam fires briefly along the random direction, and the
			// current turret angle is stored for the next frame.
			if (m_transformToTrack == null) {
				m_missAngle = Transform.eulerAngles.z;
				m_shootDuration = 0.3f;
			}
		}

		private void UpdateShootingCycle() {
			if (m_shooting && IsEnabled) {
				if (m_beam == null) {
					m_beam = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_beamPrefab, Transform.position);
				}

				// Turret calculations
				if (m_transformToTrack != null) {
					Vector3 turretUp = Transform.up;

					Vector3 toTarget = m_transformToTrack.position - Transform.position;

					// Signed angle from turret up to the target, computed as atan2(cross, dot) in
					// radians, positive counterclockwise; with up (0,1) and target (-1,0) this is
					// atan2(1, 0) = 90 degrees.
					float angleToTurn = Mathf.Atan2(turretUp.x * toTarget.y - toTarget.x * turretUp.y,
						turretUp.x * toTarget.x + turretUp.y * toTarget.y) % (2 * Mathf.PI);

					// With FireCone 30, a target at 50 degrees is clamped so the beam aims 30
					// degrees off the turret, while a target at 70 degrees sets the duration to 0
					// and ends the beam this frame.
					if (Mathf.Abs(angleToTurn * Mathf.Rad2Deg) <= FireCone*2)
					{
						angleToTurn = Mathf.Clamp(angleToTurn, -FireCone * Mathf.Deg2Rad, FireCone  * Mathf.Deg2Rad);
						m_shootVector = Quaternion.Euler(0, 0, angleToTurn * Mathf.Rad2Deg) * Transform.up;
					}
					else {
						m_shootDuration = 0f;
					}
				}
				else {
					// Rotates the stored direction by the turret's rotation since the last frame.
					m_shootVector = Quaternion.Euler(0, 0, Transform.eulerAngles.z - m_missAngle) * m_shootVector;
					m_missAngle = Transform.eulerAngles.z;
				}
				// End of turret calculations

				RaycastHit2D hit = Physics2D.Raycast(Transform.position, m_shootVector, Range * 2, m_enemy.LayerMask);

				bool targetHit = false;

				// Requiring time left means no damage lands on the frame the fire-cone check cut
				// the beam.
				if (hit.collider != null && m_shootDuration > 0) {
					Ship s = hit.collider.GetComponent<Ship>();
					if (s != null) {
						if (s.Side != Side) {
							float dist = (hit.point - (Vector2)Transform.position).magnitude;
							IntVector2 cellPosition = s.GetCellPos(m_shootVector, hit.point, dist);

							targetHit = true;
							float dmg = Damage;
							if (m_isIncremental)
							{
								// With MaxShootDuration 2 and 0.5 seconds left, phase is 1 - 0.25
								// = 0.75.
								float phase = 1f - m_shootDuration / MaxShootDuration;
								dmg *= m_incrementCurve.Evaluate(phase);
							}
							
							BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
							// Multiplying by deltaTime makes Damage a per-second rate while the
							// beam is held.
							s.DealDamageAt(dmg * Time.deltaTime, cellPosition, true, Damage, true);
							Vector3 impactForceOnShot = m_shootVector.normalized * ImpactForce;
							Vector3 impactForceOnParent = m_shootVector.normalized * ImpactPush;
							s.Impact(impactForceOnShot, impactForceOnParent, hit.point);
						}
					}
					else {
						Scrap scrap = hit.collider.GetComponent<Scrap>();
						if (scrap != null && scrap.side != Side)
						{
							targetHit = true;
							float dmg = Damage;
							if (m_isIncremental)
							{
								float phase = 1f - m_shootDuration / MaxShootDuration;
								dmg *= m_incrementCurve.Evaluate(phase);
							}
							
							scrap.TakeDamage(dmg * Time.deltaTime);
						}
					}
				}

				if (m_beam != null)
				{
					m_beam.ResetLifetime();
					if (targetHit)
					{
						m_beam.SetPoints(Transform.position, hit.point);
					}
					else
					{
						// On a miss, the beam is drawn to ten times Range along the current
						// direction.
						m_beam.SetPoints(Transform.position, Transform.position + m_shootVector * Range * 10f);
					}
				}

				// The loop sound is started once per beam and its source is kept until the beam
				// ends.
				if(m_audioSource == null) 
				{
					m_audioSource = BehaviourSingleton<AudioManager>.Instance.Play(Channel.SoundEffectsLaser, m_shootLoopSound, 0f);
					if(m_audioSource)
						m_audioSource.loop = true;
				}

				m_shootDuration -= Time.deltaTime;

				// SetLifetime(-1) is handed to the effect before the reference is dropped, so the
				// next beam spawns a new one.
				if (m_shootDuration <= 0)
				{
					m_shooting = false;
					m_transformToTrack = null;
					if (m_beam != null)
					{
						m_beam.SetLifetime(-1);
						m_beam = null;
					}
					if(m_audioSource != null)
					{
						BehaviourSingleton<AudioManager>.Instance.Play(Channel.SoundEffectsLaser, m_shootStopSound, 0f);
						m_audioSource.Stop();
						m_audioSource = null;
					}
				}
			}
			else if(m_audioSource != null)
			{
				if(m_audioSource.isPlaying) 
				{
					m_audioSource.Stop();
				}
            }
		}

		protected override void ModuleUpdate()
		{
			// The base gun update is skipped during a beam.
			if (!m_shooting)
			{
				base.ModuleUpdate();
			}

			UpdateShootingCycle();
		}

		/// <summary>
		/// Leaving battle silences the loop sound but leaves the beam state as it is.
		/// </summary>
		protected override void ShipOutOfBattle() 
		{
			if(m_audioSource && m_audioSource.isPlaying) 
			{
				m_audioSource.Stop();
			}
		}

		private void OnDestroy() 
		{
			if(m_audioSource) {
				m_audioSource.Stop();
			}
		}
	}
}
