// Stand-in for DOTween's shortcut extensions (ShortcutExtensions, DOTweenModuleUI, DOTweenModuleSprite): the DO* calls src makes, all built on TweenerCore (library not available here).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    internal static class Shortcut
    {
        internal static TweenerCore<T, T, TOptions> Make<T, TOptions>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
            where TOptions : struct
        {
            return new TweenerCore<T, T, TOptions>(getter, setter, endValue, duration) { Target = target };
        }

        internal static TweenerCore<float, float, FloatOptions> Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Make<float, FloatOptions>(target, getter, setter, endValue, duration);

        internal static TweenerCore<Vector2, Vector2, VectorOptions> Vec2(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Make<Vector2, VectorOptions>(target, getter, setter, endValue, duration);

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vec3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Make<Vector3, VectorOptions>(target, getter, setter, endValue, duration);

        internal static TweenerCore<Color, Color, ColorOptions> Col(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Make<Color, ColorOptions>(target, getter, setter, endValue, duration);

        internal static Vector2 Round(Vector2 v) => new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));

        internal static Color WithAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Shortcut.Vec3(target, () => target.position,
                x => target.position = snapping ? new Vector3(Mathf.Round(x.x), Mathf.Round(x.y), Mathf.Round(x.z)) : x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.position.y, x =>
            {
                var p = target.position;
                p.y = x;
                target.position = p;
            }, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Shortcut.Vec3(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Shortcut.Vec3(target, () => target.localScale, x => target.localScale = x, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        // Tweens the local euler angles; RotateMode.Fast takes the shortest way to an absolute end value.
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = Shortcut.Vec3(target, () => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration);
            t.CustomStartup = () =>
            {
                // Only Fast is handled here. Any other mode tweens the euler angles straight to
                // endValue, whereas DOTween's LocalAxisAdd and WorldAxisAdd add endValue as a
                // rotation about local or world axes.
                if (mode == RotateMode.Fast && !t.IsRelative)
                {
                    var s = t.StartValue;
                    var e = t.EndValue;
                    t.EndValue = new Vector3(s.x + Mathf.DeltaAngle(s.x, e.x), s.y + Mathf.DeltaAngle(s.y, e.y), s.z + Mathf.DeltaAngle(s.z, e.z));
                }
            };
            return t;
        }

        // A punch: the scale swings toward start + punch and settles back at the start value.
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var t = Shortcut.Vec3(target, () => target.localScale, x => target.localScale = x, punch, duration);
            var swings = Math.Max(1, vibrato);
            elasticity = Mathf.Clamp01(elasticity);
            t.EaseType = Ease.Linear;
            t.CustomLerp = (start, amount, e) =>
            {
                if (e >= 1f)
                {
                    return start;
                }
                var wave = (float)Math.Sin(Math.PI * swings * e) * (1f - e);
                return start + amount * (wave < 0f ? wave * elasticity : wave);
            };
            return t;
        }

        // Moves along the waypoints (starting from the current position) at constant speed over the path length.
        public static TweenerCore<Vector3, Vector3, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode mode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            var t = Shortcut.Make<Vector3, PathOptions>(target, () => target.position, x => target.position = x,
                path.Length > 0 ? path[path.Length - 1] : target.position, duration);
            t.Options.Mode = mode;
            var samples = new List<Vector3>();
            var lengths = new List<float>();
            t.CustomStartup = () =>
            {
                var points = new List<Vector3> { t.StartValue };
                points.AddRange(path);
                samples.Add(points[0]);
                // Any path type other than CatmullRom gives straight segments here, and gizmoColor
                // is never read. DOTween also has a curved CubicBezier type and draws the path in
                // the editor in gizmoColor.
                var steps = pathType == PathType.CatmullRom ? Math.Max(1, resolution) : 1;
                for (var i = 0; i < points.Count - 1; i++)
                {
                    var p0 = points[Math.Max(0, i - 1)];
                    var p1 = points[i];
                    var p2 = points[i + 1];
                    var p3 = points[Math.Min(points.Count - 1, i + 2)];
                    for (var s = 1; s <= steps; s++)
                    {
                        samples.Add(pathType == PathType.CatmullRom ? CatmullRom(p0, p1, p2, p3, (float)s / steps) : p2);
                    }
                }
                lengths.Add(0f);
                for (var i = 1; i < samples.Count; i++)
                {
                    lengths.Add(lengths[i - 1] + Vector3.Distance(samples[i - 1], samples[i]));
                }
                t.EndValue = samples[samples.Count - 1];
            };
            Vector3 PointAt(float e)
            {
                var total = lengths[lengths.Count - 1];
                if (total <= 0f)
                {
                    return samples[samples.Count - 1];
                }
                var d = Mathf.Clamp01(e) * total;
                var i = lengths.BinarySearch(d);
                if (i >= 0)
                {
                    return samples[i];
                }
                i = ~i;
                var span = lengths[i] - lengths[i - 1];
                return Vector3.Lerp(samples[i - 1], samples[i], span > 0f ? (d - lengths[i - 1]) / span : 1f);
            }
            t.CustomLerp = (start, end, e) =>
            {
                var position = PointAt(e);
                var options = t.Options;
                if (options.LookAt && options.Mode != PathMode.Ignore)
                {
                    var direction = e + options.LookAhead <= 1f ? PointAt(e + options.LookAhead) - position : position - PointAt(e - options.LookAhead);
                    if (direction.sqrMagnitude > 1e-8f)
                    {
                        if (options.Mode == PathMode.Full3D)
                        {
                            target.rotation = Quaternion.LookRotation(direction, options.Up ?? Vector3.up);
                        }
                        else
                        {
                            var axis = options.Up ?? Vector3.up;
                            var angle = (Math.Atan2(direction.y, direction.x) - Math.Atan2(axis.y, axis.x)) * 180.0 / Math.PI;
                            target.rotation = Quaternion.Euler(0f, 0f, (float)angle);
                        }
                    }
                }
                return position;
            };
            return t;
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            var t2 = t * t;
            var t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        public static TweenerCore<float, float, FloatOptions> DOOrthoSize(this Camera target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.orthographicSize, x => target.orthographicSize = x, endValue, duration);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.color.a, x => target.color = Shortcut.WithAlpha(target.color, x), endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
            Shortcut.Col(target, () => target.color, x => target.color = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.alpha, x => target.alpha = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration);

        /// <summary>
        /// richTextEnabled is ignored in this stub; in DOTween it keeps rich-text tags whole while
        /// the text is typed out.
        /// </summary>
        public static TweenerCore<string, string, StringOptions> DOText(this Text target, string endValue, float duration, bool richTextEnabled = true) =>
            Shortcut.Make<string, StringOptions>(target, () => target.text, x => target.text = x, endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            Shortcut.Vec2(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Shortcut.Vec2(target, () => target.anchorMin, x => target.anchorMin = snapping ? Shortcut.Round(x) : x, endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Shortcut.Vec2(target, () => target.anchorMax, x => target.anchorMax = snapping ? Shortcut.Round(x) : x, endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            Shortcut.Vec2(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOPivotX(this RectTransform target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.pivot.x, x => target.pivot = new Vector2(x, target.pivot.y), endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOPivotY(this RectTransform target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.pivot.y, y => target.pivot = new Vector2(target.pivot.x, y), endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.horizontalNormalizedPosition, x => target.horizontalNormalizedPosition = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration) =>
            Shortcut.Float(target, () => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration) =>
            Shortcut.Vec2(target, () => new Vector2(target.preferredWidth, target.preferredHeight), x =>
            {
                target.preferredWidth = x.x;
                target.preferredHeight = x.y;
            }, endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            Shortcut.Col(target, () => target.color, x => target.color = x, endValue, duration);
    }
}
