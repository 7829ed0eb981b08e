/*
 * Shows experience gained as a counting number and a filling ring that wraps around on each
 * level-up. SetStats must be called first to store the starting experience and level and reset the
 * display. Animate then tweens the number up to the gain over half a second while a coroutine
 * advances the ring in steps.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class ExperienceCounter : MonoBehaviour
	{
		[SerializeField] private Image m_experienceCircleFill;
		[SerializeField] private Text m_playerLevelText;
		[SerializeField] private Text m_experienceAmount;

		private long _experienceGained;
		private long _oldPlayerExperience;
		private int _oldPlayerLevel;

		public void SetStats(long experienceGained, long oldPlayerExperience, int oldPlayerLevel)
		{
			_experienceGained = experienceGained;
			_oldPlayerExperience = oldPlayerExperience;
			_oldPlayerLevel = oldPlayerLevel;
			// Fill is the old experience over the next level's requirement, e.g. 300 of 1200 gives
			// 0.25.
			var circleFill = (float) _oldPlayerExperience /
			                 Data.CustomScriptableObject<Settings>.Instance.GetXPRequirementForLevel(_oldPlayerLevel + 1);

			m_experienceCircleFill.fillAmount = circleFill;
			m_experienceAmount.text = "0";
			m_playerLevelText.text = _oldPlayerLevel.ToString();
		}
		
		public Coroutine Animate()
		{
			m_experienceAmount.FlashText();
			return StartCoroutine(AnimationCoroutine());
		}

		void SetExperienceAmount(int value)
		{
			m_experienceAmount.text = TextNumberDotDivider.Convert(value.ToString());
		}

		IEnumerator AnimationCoroutine()
		{
			var experienceLeft = _experienceGained;
			var xp = _oldPlayerExperience;
			var fps              = Application.targetFrameRate;
			// Step is the gain split over one second's target frame count, at least 1: 600 XP at
			// 60 fps gives 10 per step.
			var step           = Math.Max(1L, experienceLeft / fps);
			var                level = _oldPlayerLevel;

			// The tween starts from the displayed number, which SetStats resets to "0".
			DOVirtual.Float(Convert.ToInt32(m_experienceAmount.text), _experienceGained, 0.5f, value =>
				SetExperienceAmount((int) value)).SetTarget(m_experienceAmount).Play();

			while (true)
			{
				step  = step > experienceLeft ? experienceLeft : step;
				xp   += step;
				experienceLeft -= step;

				var xpRequirement = Data.CustomScriptableObject<Settings>.Instance.GetXPRequirementForLevel(level + 1);
				var amount = (float)xp / xpRequirement;
				m_experienceCircleFill.fillAmount = amount;
				// At most one level is gained per step; the excess experience carries into the
				// next level's ring.
				if (amount >= 1f)
				{
					level++;
					m_playerLevelText.text = level.ToString();
					xp   -= xpRequirement;
				}

				// With zero gain the step is clamped to 0, so the loop runs once and stops.
				if (experienceLeft <= 0)
					break;

				yield return new WaitForSeconds(0.5f / fps);
			}
		}

		void OnDisable()
		{
			// Kills the tween tied to the text so it stops updating a disabled counter.
			DOTween.Kill(m_experienceAmount);
		}
	}
}
