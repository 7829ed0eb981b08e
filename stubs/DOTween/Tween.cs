// Stand-in for the DOTween tween engine: DG.Tweening.Tween, Tweener, TweenerCore, Sequence and the frame-loop manager (library not available here).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    /// <summary>
    /// This stub has no Sidescroller2D member, which DOTween's PathMode defines next to Ignore,
    /// Full3D and TopDown2D.
    /// </summary>
    public enum PathMode
    {
        Ignore,
        Full3D,
        TopDown2D
    }

    /// <summary>
    /// Only Fast is defined in this stub, while DOTween's RotateMode also has FastBeyond360,
    /// WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode
    {
        Fast
    }

    public abstract class Tween
    {
        public TweenCallback onStart;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;

        internal object Target;
        internal object Id;
        internal float DelayTime;
        internal int Loops = 1;
        internal LoopType LoopKind;
        internal Ease EaseType;
        internal AnimationCurve EaseCurve;
        internal bool IsRelative;
        internal bool IsSpeedBased;
        internal bool IgnoreTimeScale;
        internal bool AutoKill = true;
        internal float OneLoopDuration;

        internal bool Active = true;
        internal bool Playing = true;
        internal bool Completed;
        internal Sequence Parent;
        internal float FullPosition;
        internal int CompletedLoops;
        internal int PauseVersion;

        private bool _startupDone;
        private bool _delayDone;
        private float _elapsedDelay;

        protected Tween(Ease ease)
        {
            EaseType = ease;
            TweenManager.Add(this);
        }

        internal bool StartupDone => _startupDone;

        internal int EffectiveLoops => Loops == -1 && OneLoopDuration <= 0f ? 1 : Loops;

        internal float FullDuration => EffectiveLoops == -1 ? float.PositiveInfinity : OneLoopDuration * EffectiveLoops;

        internal bool TargetDestroyed => Target is UnityEngine.Object o && o == null;

        internal Tween Root => Parent == null ? this : Parent.Root;

        protected abstract void Startup();

        protected abstract void Render(float loopPosition, int loopIndex, bool callbacks);

        protected virtual void BeginLoop()
        {
        }

        internal virtual void Rewound()
        {
        }

        internal float Evaluate(float t)
        {
            return EaseCurve != null ? EaseCurve.Evaluate(t) : EaseFunctions.Evaluate(EaseType, t);
        }

        internal void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal void EnsureStartup(bool callbacks)
        {
            if (_startupDone)
            {
                return;
            }
            _startupDone = true;
            Startup();
            if (callbacks)
            {
                Fire(onStart);
            }
        }

        // Moves the tween to a position on its whole timeline (all loops), rendering the value and firing
        // its own callbacks (own) and those of nested tweens and sequence callbacks (inner).
        internal void MoveTo(float to, bool own, bool inner)
        {
            EnsureStartup(own);
            if (!Active)
            {
                return;
            }
            var loops = EffectiveLoops;
            var full = FullDuration;
            to = Math.Max(0f, Math.Min(to, full));
            int newLoops;
            float newPos;
            if (OneLoopDuration <= 0f)
            {
                newLoops = loops;
                newPos = 0f;
            }
            else
            {
                newLoops = (int)Math.Floor(to / OneLoopDuration);
                newPos = to - newLoops * OneLoopDuration;
                if (loops != -1 && newLoops >= loops)
                {
                    newLoops = loops;
                    newPos = OneLoopDuration;
                }
            }
            var wasComplete = Completed;
            var complete = loops != -1 && newLoops >= loops;
            var first = CompletedLoops;
            if (newLoops - first > 4 && !complete)
            {
                first = newLoops - 4;
            }
            var pauseVersion = Root.PauseVersion;
            for (var i = first; i < newLoops && Active; i++)
            {
                Render(OneLoopDuration, i, inner);
                if (Root.PauseVersion != pauseVersion)
                {
                    // Paused from a nested callback: stay inside this loop so the rest runs after Play.
                    FullPosition = (i + 1) * OneLoopDuration;
                    return;
                }
                CompletedLoops = i + 1;
                FullPosition = CompletedLoops * OneLoopDuration;
                if (own)
                {
                    Fire(onStepComplete);
                }
                if (Active && (loops == -1 || i + 1 < loops))
                {
                    BeginLoop();
                }
            }
            if (!Active)
            {
                return;
            }
            CompletedLoops = newLoops;
            FullPosition = to;
            Completed = complete;
            if (!complete)
            {
                Render(newPos, newLoops, inner);
                if (Root.PauseVersion != pauseVersion)
                {
                    return;
                }
            }
            if (own)
            {
                Fire(onUpdate);
                if (complete && !wasComplete && Active)
                {
                    Fire(onComplete);
                }
            }
        }

        internal void Advance(float deltaTime)
        {
            if (!_delayDone)
            {
                _elapsedDelay += deltaTime;
                if (_elapsedDelay < DelayTime)
                {
                    return;
                }
                deltaTime = _elapsedDelay - DelayTime;
                _delayDone = true;
            }
            MoveTo(FullPosition + deltaTime, true, true);
            if (Active && Completed)
            {
                Playing = false;
                if (AutoKill)
                {
                    DoKill();
                }
            }
        }

        internal void DoComplete()
        {
            if (!Active || Parent != null || EffectiveLoops == -1)
            {
                return;
            }
            _delayDone = true;
            if (!Completed)
            {
                MoveTo(FullDuration, true, false);
            }
            Playing = false;
            if (Active && AutoKill)
            {
                DoKill();
            }
        }

        internal virtual void DoKill()
        {
            Active = false;
            Playing = false;
        }

        internal bool Matches(object targetOrId)
        {
            return ReferenceEquals(Target, targetOrId) || Id != null && Id.Equals(targetOrId);
        }
    }

    public abstract class Tweener : Tween
    {
        protected Tweener() : base(Ease.OutQuad)
        {
        }

        internal abstract void SetFrom();
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float Time;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Fired;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _lastInsertTime;
        private float _lastPosition = -1f;
        private int _renderLoop = -1;

        internal Sequence() : base(Ease.Linear)
        {
        }

        public Sequence Append(Tween t) => Insert(OneLoopDuration, t);

        public Sequence Join(Tween t) => Insert(_lastInsertTime, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || !t.Active || t.Parent != null || t == this)
            {
                return this;
            }
            t.Parent = this;
            t.Playing = false;
            if (t.Loops == -1)
            {
                t.Loops = 1;
            }
            var start = atPosition + t.DelayTime;
            t.DelayTime = 0f;
            _items.Add(new Item { Time = start, Tween = t });
            _lastInsertTime = atPosition;
            OneLoopDuration = Math.Max(OneLoopDuration, start + t.FullDuration);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _items.Add(new Item { Time = OneLoopDuration, Callback = callback });
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            OneLoopDuration += interval;
            return this;
        }

        protected override void Startup()
        {
        }

        internal override void Rewound()
        {
            _renderLoop = -1;
        }

        protected override void BeginLoop()
        {
            if (LoopKind == LoopType.Yoyo)
            {
                return;
            }
            for (var i = _items.Count - 1; i >= 0; i--)
            {
                var child = _items[i].Tween;
                if (child != null && child.StartupDone)
                {
                    child.MoveTo(0f, false, false);
                    child.Rewound();
                }
            }
        }

        protected override void Render(float loopPosition, int loopIndex, bool callbacks)
        {
            var d = OneLoopDuration;
            var p = loopPosition;
            if (EaseType != Ease.Linear || EaseCurve != null)
            {
                p = Evaluate(d > 0f ? p / d : 1f) * d;
            }
            var reversed = LoopKind == LoopType.Yoyo && loopIndex % 2 == 1;
            if (reversed)
            {
                p = d - p;
            }
            if (loopIndex != _renderLoop)
            {
                _renderLoop = loopIndex;
                _lastPosition = reversed ? d : 0f;
                foreach (var item in _items)
                {
                    item.Fired = reversed;
                }
            }
            var forward = p >= _lastPosition;
            var root = Root;
            var pauseVersion = root.PauseVersion;
            var items = _items.ToArray();
            for (var n = 0; n < items.Length; n++)
            {
                var item = items[forward ? n : items.Length - 1 - n];
                if (item.Tween == null)
                {
                    if (forward ? !item.Fired && item.Time <= p : item.Fired && item.Time >= p)
                    {
                        item.Fired = forward;
                        if (callbacks)
                        {
                            Fire(item.Callback);
                        }
                    }
                }
                else
                {
                    var child = item.Tween;
                    var local = p - item.Time;
                    if (local < 0f && !child.StartupDone || !child.Active)
                    {
                        continue;
                    }
                    local = Math.Max(0f, Math.Min(local, child.FullDuration));
                    if (child.StartupDone && child.FullPosition == local && child.Completed == (local >= child.FullDuration))
                    {
                        continue;
                    }
                    child.MoveTo(local, callbacks, callbacks);
                }
                if (!Active || root.PauseVersion != pauseVersion)
                {
                    // Killed or paused from a callback: the rest of the timeline waits (for Play).
                    return;
                }
            }
            _lastPosition = p;
        }

        internal override void DoKill()
        {
            base.DoKill();
            foreach (var item in _items)
            {
                if (item.Tween != null && item.Tween.Active)
                {
                    item.Tween.DoKill();
                }
            }
        }
    }

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal TPlugOptions Options;

        internal DOGetter<T1> Getter;
        internal DOSetter<T1> Setter;
        internal T2 StartValue;
        internal T2 EndValue;
        internal TweenOps<T2> Ops = TweenOps<T2>.Default;
        internal Func<T2, T2, float, T2> CustomLerp;
        internal Action CustomStartup;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration)
        {
            Getter = getter;
            Setter = setter;
            EndValue = endValue;
            OneLoopDuration = duration;
        }

        private T2 Current => (T2)(object)Getter();

        private void Apply(T2 value) => Setter((T1)(object)value);

        internal override void SetFrom()
        {
            var from = EndValue;
            EndValue = Current;
            Apply(from);
        }

        protected override void Startup()
        {
            StartValue = Current;
            if (IsRelative && Ops != null)
            {
                EndValue = Ops.Add(StartValue, EndValue);
            }
            CustomStartup?.Invoke();
            if (IsSpeedBased)
            {
                var speed = OneLoopDuration;
                var distance = Ops != null ? Ops.Distance(StartValue, EndValue) : 0f;
                OneLoopDuration = speed > 0f ? distance / speed : 0f;
            }
        }

        protected override void Render(float loopPosition, int loopIndex, bool callbacks)
        {
            if (TargetDestroyed)
            {
                return;
            }
            var t = OneLoopDuration > 0f ? loopPosition / OneLoopDuration : 1f;
            if (LoopKind == LoopType.Yoyo && loopIndex % 2 == 1)
            {
                t = 1f - t;
            }
            var e = Evaluate(t);
            if (LoopKind == LoopType.Incremental)
            {
                e += loopIndex;
            }
            Apply(CustomLerp != null ? CustomLerp(StartValue, EndValue, e) : Ops.Lerp(StartValue, EndValue, e));
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static bool _hooked;

        internal static void Add(Tween tween)
        {
            if (!_hooked)
            {
                _hooked = true;
                EngineLoop.FrameUpdate += Update;
            }
            _tweens.Add(tween);
        }

        internal static List<Tween> Roots(object targetOrId)
        {
            return _tweens.FindAll(t => t.Active && t.Parent == null && t.Matches(targetOrId));
        }

        private static void Update()
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (!tween.Active || tween.Parent != null || !tween.Playing)
                {
                    continue;
                }
                if (tween.TargetDestroyed)
                {
                    tween.DoKill();
                    continue;
                }
                var dt = (tween.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) * DOTween.timeScale;
                try
                {
                    tween.Advance(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.DoKill();
                }
            }
            _tweens.RemoveAll(t => !t.Active || t.Parent != null);
        }
    }

    public sealed class WaitForTween : CustomYieldInstruction
    {
        private readonly Tween _tween;

        internal WaitForTween(Tween tween)
        {
            _tween = tween;
        }

        public override bool keepWaiting => _tween != null && _tween.Active && !_tween.Completed;
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

    internal sealed class TweenOps<T>
    {
        public Func<T, T, float, T> Lerp;
        public Func<T, T, T> Add;
        public Func<T, T, float> Distance;

        public static readonly TweenOps<T> Default = (TweenOps<T>)TweenOps.For(typeof(T));
    }

    internal static class TweenOps
    {
        internal static object For(Type type)
        {
            if (type == typeof(float))
            {
                return new TweenOps<float>
                {
                    Lerp = (a, b, t) => a + (b - a) * t,
                    Add = (a, b) => a + b,
                    Distance = (a, b) => Math.Abs(b - a)
                };
            }
            if (type == typeof(Vector2))
            {
                return new TweenOps<Vector2>
                {
                    Lerp = Vector2.LerpUnclamped,
                    Add = (a, b) => a + b,
                    Distance = Vector2.Distance
                };
            }
            if (type == typeof(Vector3))
            {
                return new TweenOps<Vector3>
                {
                    Lerp = Vector3.LerpUnclamped,
                    Add = (a, b) => a + b,
                    Distance = Vector3.Distance
                };
            }
            if (type == typeof(Color))
            {
                return new TweenOps<Color>
                {
                    Lerp = Color.LerpUnclamped,
                    Add = (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
                    Distance = (a, b) => (float)Math.Sqrt((a.r - b.r) * (a.r - b.r) + (a.g - b.g) * (a.g - b.g) +
                                                          (a.b - b.b) * (a.b - b.b) + (a.a - b.a) * (a.a - b.a))
                };
            }
            if (type == typeof(string))
            {
                return new TweenOps<string>
                {
                    Lerp = LerpText,
                    Add = (a, b) => a + b,
                    Distance = (a, b) => Math.Max((a ?? "").Length, (b ?? "").Length)
                };
            }
            // Only float, Vector2, Vector3, Color and string get arithmetic here. Any other type
            // gets null, so a tween of it can render only through CustomLerp. DOTween ships
            // plugins for more types, such as Quaternion and Rect.
            return null;
        }

        // Types the end text over the start text: the first part of the end text, then what is left of the start text.
        private static string LerpText(string start, string end, float t)
        {
            start = start ?? "";
            end = end ?? "";
            t = Math.Max(0f, Math.Min(t, 1f));
            var shown = (int)Math.Round(end.Length * t);
            var tail = Math.Max(0, Math.Min(start.Length - shown, (int)Math.Round((start.Length - shown) * (1f - t))));
            return end.Substring(0, shown) + (tail > 0 ? start.Substring(shown, tail) : "");
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These option structs carry no fields in this stub, while DOTween's versions hold settings
    /// such as snapping, axis constraints, alpha-only and rich-text or scramble options, so no such
    /// setting can take effect here.
    /// </summary>
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct StringOptions
    {
    }

    public struct PathOptions
    {
        public bool LookAt;
        public float LookAhead;
        public Vector3? Up;
        public PathMode Mode;
    }
}
