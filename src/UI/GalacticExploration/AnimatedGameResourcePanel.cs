/*
 * Adds a two-stage reveal animation, built on DOTween sequences, to a resource panel. When a
 * resource is assigned, the icon, amount, name, background, border tint and rare effect are put
 * into a pre-reveal state, and the original border colour and rare-effect visibility are
 * remembered. BlinkAndShowBackground then shrinks and fades the background blink. BlinkAndShowItem
 * restores the icon scale, text alpha, border colour and rare effect in parallel. Each reveal
 * passes its previous sequence to SafeKill before building a new one.
 */
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GalacticExploration
{
	public class AnimatedGameResourcePanel : GameResourcePanel
	{
	
		[SerializeField] private Image _background;
		[SerializeField] private Image _backgroundBlink;
		[SerializeField] private Image _itemBlink;
		[SerializeField] private float _backgroundBlinkStartScale = 1.5f;
		[SerializeField] private float _itemBlinkStartScale = 1.5f;
		[SerializeField] private float _itemStartScale = 1.3f;
		
		
		private Sequence _backgroundEffect;
		private Sequence _itemEffect;
		/// <summary>
		/// Border colour read before the panel is tinted with the normal colour; BlinkAndShowItem
		/// tweens the border back to it.
		/// </summary>
		private Color _nativeColor;
		/// <summary>
		/// Whether the rare effect was active when the resource was set; it stays switched off
		/// until BlinkAndShowItem restores this state.
		/// </summary>
		private bool _rareEffectEnabled;
		
		
		protected override void OnGameResourceSet()
		{
			Icon.Hide();
			// Enlarges the icon by _itemStartScale (scale 1 becomes 1.3); BlinkAndShowItem tweens
			// to the current scale divided by the same factor, returning to the original size.
			Icon.Transform.localScale = Icon.Transform.localScale * _itemStartScale;
			_amount.SetAlpha(0);
			if (_name != null)
			{
				_name.SetAlpha(0);
			}
			
			_background.gameObject.SetActive(false);
			_backgroundBlink.SetAlpha(1);
			_backgroundBlink.transform.localScale = new Vector3(_backgroundBlinkStartScale, _backgroundBlinkStartScale);
			
			_itemBlink.gameObject.SetActive(false);
			_itemBlink.SetAlpha(1);
			_itemBlink.transform.localScale = new Vector3(_itemBlinkStartScale, _itemBlinkStartScale);
			
			if (_border != null)
			{
				// Must be read before SetBorderColor below overwrites the colour.
				_nativeColor = _border.color;
			}
			SetBorderColor(_normalColor);

			if (_rareEffect != null)
			{
				_rareEffectEnabled = _rareEffect.gameObject.activeSelf;
			}
			EnableRareEffect(false);
		}

		public void BlinkAndShowBackground(float duration)
		{
			_background.gameObject.SetActive(true);

			_backgroundEffect.SafeKill();
			_backgroundEffect = DOTween.Sequence();
			// The two steps run one after the other, each taking half of duration: the blink
			// scales down to 1, then fades out (0.4 s gives 0.2 s + 0.2 s).
			_backgroundEffect
				.Append(_backgroundBlink.transform.DOScale(1, duration * 0.5f))
				.Append(_backgroundBlink.DOFade(0, duration * 0.5f));
			_backgroundEffect.Play();
		}

		public void BlinkAndShowItem(float blinkDuration)
		{
			Icon.Show();
			_itemBlink.gameObject.SetActive(true);

			_itemEffect.SafeKill();
			_itemEffect = DOTween.Sequence();
			// Every tween after the first is joined, so the fade, scales, text fades and border
			// colour all run together over blinkDuration.
			_itemEffect
				.Append(_itemBlink.DOFade(0, blinkDuration))
				.Join(_itemBlink.transform.DOScale(1, blinkDuration))
				.Join(Icon.Transform.DOScale(Icon.Transform.localScale / _itemStartScale, blinkDuration))
				.Join(_amount.DOFade(1, blinkDuration));
			if (_name != null)
			{
				_itemEffect.Join(_name.DOFade(1, blinkDuration));
			}

			if (_border != null)
			{
				_itemEffect.Join(_border.DOColor(_nativeColor, blinkDuration));
			}

			if (_rareEffect != null)
			{
				EnableRareEffect(_rareEffectEnabled);
				// Starts the rare effect at zero scale so it grows to full size along with the
				// rest of the reveal.
				_rareEffect.transform.localScale = Vector3.zero;
				_itemEffect.Join(_rareEffect.transform.DOScale(1, blinkDuration));
			}

			_itemEffect.Play();
		}
	}
}
