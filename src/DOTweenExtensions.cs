using System.Runtime.CompilerServices;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_EDITOR
using Tools.Logger;
using UnityEditor;
#endif

public static class DOTweenExtensions
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void SafeKill(this Tween tween, bool complete = false)
	{
		if (tween != null && tween.IsActive())
		{
			tween.Kill(complete);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsNullOrInactive(this Tween tween)
	{
		return tween == null || !tween.IsActive();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsNullOrCompleted(this Tween tween)
	{
		return tween == null || tween.IsComplete();
	}

	public static void FlashText(this Text text)
	{
		FlashText(text, Color.white);
	}

	public static void FlashText(this Text text, Color color)
	{
		FlashText(text, color, new Vector3(1.1f, 1.1f, 1f));
	}

	public static void FlashText(this Text text, Color color, Vector3 scale)
	{
		DOTween.Kill(text, true);
		DOTween.Kill(text.transform, true);

		text.DOColor(color, 0.5f)
						 .SetEase(Ease.InOutSine)
						 .SetLoops(2, LoopType.Yoyo)
						 .Play();

		text.transform.DOScale(scale, 0.5f)
		    .SetEase(Ease.InOutSine)
		    .SetLoops(2, LoopType.Yoyo)
		    .Play();
	}

	public static void FullScreenShow(this RectTransform transform, bool instant = false, Ease easing = Ease.Linear, TweenCallback onComplete = null)
	{
		DOTween.Kill(transform);

		if (instant)
		{
			transform.anchorMin = new Vector2(0, 0);
			transform.anchorMax = new Vector2(1, 1);
			onComplete?.Invoke();
		}
		else
		{
			transform.anchorMin = new Vector2(1, 0);
			transform.anchorMax = new Vector2(2, 1);
			transform.DOAnchorMin(new Vector2(0, 0), 0.5f).SetEase(easing).Play();
			transform.DOAnchorMax(new Vector2(1, 1), 0.5f).SetEase(easing).OnComplete(onComplete).Play();
		}
	}

	public static void FullScreenHide(this RectTransform transform, bool instant = false, Ease easing = Ease.Linear, TweenCallback onComplete = null)
	{
		DOTween.Kill(transform);

		if (instant)
		{
			transform.anchorMin = new Vector2(1, 0);
			transform.anchorMax = new Vector2(2, 1);
			onComplete?.Invoke();
		}
		else
		{
			transform.DOAnchorMin(new Vector2(1, 0), 0.5f).SetEase(easing).Play();
			transform.DOAnchorMax(new Vector2(2, 1), 0.5f).SetEase(easing).OnComplete(onComplete).Play();
		}
	}

	public static void MoveHorizontal(this RectTransform transform, float from, float to, bool instant = false, Ease easing = Ease.Linear, TweenCallback onComplete = null)
	{
		DOTween.Kill(transform);

		var endPos = transform.anchoredPosition;

		if (instant)
		{
			endPos.x                  = to;
			transform.anchoredPosition = endPos;
			onComplete?.Invoke();
		}
		else
		{
			endPos.x = from;
			transform.anchoredPosition = endPos;
			transform.DOAnchorPosX(to, 0.5f).SetEase(easing).OnComplete(onComplete).Play();
		}
	}

	public static Tween FastShow(this Graphic input)
	{
		return FastFade(input, 1f);
	}

	public static Tween FastHide(this Graphic input)
	{
		return FastFade(input, 0f);
	}

	public static Tween FastFade(this Graphic input, float endValue)
	{
		DOTween.Kill(input);
		return input.DOFade(endValue, 0.35f)
		            .SetEase(Ease.Linear)
		            .Play();
	}

	public static Tween FastShow(this CanvasGroup input)
	{
		return FastFade(input, 1f);
	}

	public static Tween FastHide(this CanvasGroup input)
	{
		return FastFade(input, 0f);
	}

	public static Tween FastFade(this CanvasGroup input, float endValue)
	{
		DOTween.Kill(input);
		return input.DOFade(endValue, 0.35f)
		            .SetEase(Ease.Linear)
		            .Play();
	}
}
