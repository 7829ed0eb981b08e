// Stand-in for DOTween's entry points and tween settings/control extensions: DOTween, DOVirtual, TweenSettingsExtensions, TweenExtensions (library not available here).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static float timeScale = 1f;

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration);

        public static TweenerCore<string, string, StringOptions> To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration) =>
            new TweenerCore<string, string, StringOptions>(getter, setter, endValue, duration);

        public static int Kill(object targetOrId, bool complete = false)
        {
            var tweens = TweenManager.Roots(targetOrId);
            foreach (var tween in tweens)
            {
                tween.Kill(complete);
            }
            return tweens.Count;
        }

        public static int Complete(object targetOrId)
        {
            var tweens = TweenManager.Roots(targetOrId);
            foreach (var tween in tweens)
            {
                tween.Complete();
            }
            return tweens.Count;
        }

        public static bool IsTweening(object targetOrId) => TweenManager.Roots(targetOrId).Count > 0;
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var value = from;
            return DOTween.To(() => value, x =>
            {
                value = x;
                onVirtualUpdate(x);
            }, to, duration);
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var sequence = DOTween.Sequence().AppendInterval(delay).AppendCallback(callback);
            sequence.IgnoreTimeScale = ignoreTimeScale;
            return sequence;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            t.EaseCurve = null;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t.Parent == null && !t.StartupDone)
            {
                t.Loops = loops == 0 ? 1 : loops < 0 ? -1 : loops;
                t.LoopKind = loopType;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t.Parent == null && !t.StartupDone)
            {
                t.DelayTime = delay;
            }
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.Target = target;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.Id = id;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.IsRelative = isRelative;
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (t is Tweener)
            {
                t.IsSpeedBased = isSpeedBased;
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // Turns a TO tween into a FROM tween: the target jumps to the given value now and tweens back to where it was.
        public static T From<T>(this T t) where T : Tweener
        {
            if (!t.StartupDone)
            {
                t.SetFrom();
            }
            return t;
        }

        public static TweenerCore<Vector3, Vector3, PathOptions> SetLookAt(this TweenerCore<Vector3, Vector3, PathOptions> t, float lookAhead,
            Vector3? forwardDirection = null, Vector3? up = null)
        {
            t.Options.LookAt = true;
            // forwardDirection is ignored in this stub; DOTween uses it as the forward axis when
            // it orients the target along the path.
            t.Options.LookAhead = Math.Max(0.0001f, lookAhead);
            t.Options.Up = up;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.Active && t.Parent == null && !t.Completed)
            {
                t.Playing = true;
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.Active && t.Parent == null)
            {
                t.Playing = false;
                t.PauseVersion++;
            }
            return t;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.Active || t.Parent != null)
            {
                return;
            }
            if (complete)
            {
                t.DoComplete();
            }
            if (t.Active)
            {
                t.DoKill();
            }
        }

        public static void Complete(this Tween t)
        {
            t?.DoComplete();
        }

        public static bool IsActive(this Tween t) => t != null && t.Active;

        public static bool IsComplete(this Tween t) => t != null && t.Active && t.Completed;

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.Active)
            {
                return 0f;
            }
            return includeLoops ? t.FullDuration : t.OneLoopDuration;
        }

        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTween(t);
    }
}
