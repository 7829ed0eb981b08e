/*
 * Plays a warp animation through three states: Idle, RampUp and RampDown. RampUp plays a sound and
 * turns the lights on. Each frame it then raises a normalized time from 0 to 1 that sets the
 * rotation speed, light colour and intensity, and the chance of emitting a particle; when time
 * passes the duration it resets and emits a splash. RampDown emits a splash, then runs time down
 * from its full duration on its own rotation curve. Once time falls below zero the effect switches
 * to Idle and turns the lights off. Particles appear at random points in a rectangle around the
 * transform, sized by SetSize.
 */
using System.Collections.Generic;
using Audio;
using UnityEngine;
using UnityEngine.Serialization;

public class WarpEffect : MonoBehaviour
{
	[SerializeField]
	Gradient m_lightColorGradient;
	[SerializeField]
	AnimationCurve m_rotationSpeed;
	[SerializeField]
	AnimationCurve m_rotationSpeedRampDown;
	[SerializeField]
	int m_particleCount;
	[SerializeField]
	float m_intensity;
	[SerializeField]
	float m_rampUpDuration;
	[SerializeField]
	float m_rampDownDuration;
	[SerializeField]
	float m_particleRampUpRate;
	[SerializeField]
	float m_particleRampDownRate;
	[SerializeField]
	List<Light> m_lights;
	[SerializeField]
	ParticleSystem m_particleSystem;
	[SerializeField]
    ParticleSystem m_particleSplashSystem;
    [SerializeField]
    Transform m_lightsContainer;
    [SerializeField]
    AudioClip m_audioClip;
    
	float          _time;
	WarpState      _currentState;
	/// <summary>
	/// Width and height of the particle area in local units, before SetSize pads them.
	/// </summary>
	IntVector2     _size = new IntVector2(3, 8);

	public void Kill()
	{
		SetState(WarpState.Idle);
	}

	public void RampUp()
	{
		// Repeated calls while already ramping up are ignored, so neither the sound nor the timer
		// restarts.
		if (_currentState != WarpState.RampUp)
			SetState(WarpState.RampUp);
	}

	public void RampDown() { SetState(WarpState.RampDown); }

	void SetState(WarpState state)
	{
		_currentState = state;
		switch(state)
		{
			case WarpState.Idle:
				foreach(var l in m_lights)
					l.enabled = false;
				break;
			case WarpState.RampDown:
				// Ramp-down counts down from its full duration, so its normalized time runs from 1
				// to 0.
				_time = m_rampDownDuration;
				SpawnSplashParticles(m_particleCount);
				foreach(var l in m_lights)
					l.enabled = true;
				break;
			case WarpState.RampUp:
				BehaviourSingleton<AudioManager>.Instance.Play(Channel.SoundEffectsGeneric, m_audioClip, 0f);
				
				_time = 0;
				foreach(var l in m_lights)
					l.enabled = true;
				break;
		}
	}

	void Update()
	{
		switch(_currentState)
		{
			case WarpState.RampUp:
				_time += Time.deltaTime;
				var g = Mathf.Clamp01(_time / m_rampUpDuration);
				m_lightsContainer.transform.Rotate(0, 0, Time.deltaTime * m_rotationSpeed.Evaluate(g));
				var c = m_lightColorGradient.Evaluate(g);
				foreach(var light in m_lights)
				{
					// Light strength follows the gradient's alpha, so a fully transparent gradient
					// point dims the lights to 0.
					light.intensity = m_intensity * c.a;
					light.color     = c;
				}

				// The chance of a particle each frame grows with progress: a rate of 0.4 at g =
				// 0.5 spawns one on about 20% of frames.
				if(Random.value < m_particleRampUpRate * g)
				{
					SpawnRampParticle();
				}

				if(_time > m_rampUpDuration)
				{
					// Time restarts at 0 instead of leaving the state, so ramp-up loops, with a
					// splash each cycle, until RampDown or Kill is called.
					_time = 0f;
					SpawnSplashParticles(m_particleCount);
				}

				break;
			case WarpState.RampDown:
				_time -= Time.deltaTime;
				var t = Mathf.Clamp01(_time / m_rampDownDuration);
				m_lightsContainer.transform.Rotate(0, 0, Time.deltaTime * m_rotationSpeedRampDown.Evaluate(t));
				var c2 = m_lightColorGradient.Evaluate(t);
				foreach(var l in m_lights)
				{
					l.intensity = m_intensity * c2.a;
					l.color     = c2;
				}

				if(Random.value < m_particleRampDownRate * t)
				{
					m_particleSystem.Emit(1);
				}

				// Once time drops below 0 the effect goes Idle, which turns the lights off.
				if(_time < 0)
				{
					_time = 0;
					SetState(WarpState.Idle);
				}

				break;
		}
	}

	void SpawnSplashParticles(int count)
	{
		var emitParams = new ParticleSystem.EmitParams
		{
			velocity = Vector3.zero,
			startSize = m_particleSplashSystem.main.startSizeMultiplier,
			startLifetime = m_particleSplashSystem.main.startLifetimeMultiplier,
			startColor = m_particleSplashSystem.main.startColor.color
		};
		
		for(var i = 0; i < count; ++i)
		{
			emitParams.position = RandomParticlePosition;
			m_particleSplashSystem.Emit(emitParams, 1);
		}
	}

	void SpawnRampParticle()
	{
		var main = m_particleSystem.main;
		var startSize = main.startSizeMultiplier;
		// Particle size scales with the area height: the default height 8 gives a factor of 8/14,
		// about 0.57, before a random 0 to 2 is added.
		startSize *= _size.y / 14f;
		startSize += Random.Range(0f, 2f);

		var emitParams = new ParticleSystem.EmitParams
		{
			position = RandomParticlePosition,
			velocity = Vector3.zero,
			startSize = startSize,
			startLifetime = m_particleSystem.main.startLifetimeMultiplier,
			startColor = m_particleSystem.main.startColor.color
		};
		
		m_particleSystem.Emit(emitParams, 1);
	}

	public float RampUpDuration => m_rampUpDuration;

	public void SetSize(IntVector2 size)
	{
		_size = size;
		// Pads the given size by 2 in width and 1 in height, so a 3 × 8 size becomes 5 × 9.
		_size.x += 2;
		_size.y++;
	}

	Vector3 RandomParticlePosition
	{
		get
		{
			// Picks a uniform point in a rectangle centred on the transform, then converts it from
			// local to world space.
			var randomX = Random.Range(-_size.x / 2f, _size.x / 2f);
			var randomY = Random.Range(-_size.y / 2f, _size.y / 2f);
			return transform.TransformPoint(new Vector3(randomX, randomY));
		}
	}

	private enum WarpState
	{
		Idle,
		RampUp,
		RampDown
	}
}
