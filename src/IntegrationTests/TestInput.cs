/*
 * Replaces Unity's BaseInput so tests can inject a single fake touch that UI input reads in place
 * of real hardware. While the mock is in use, it reports one touch, touch support and no mouse,
 * and answers primary mouse-button queries from the touch phase. Otherwise calls fall through to
 * the base input unless IgnoreNativeInput suppresses them. The click and drag coroutines step the
 * mock through Began, Moved and Ended across frames and end by releasing it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace IntegrationTests
{
    public class TestInput : UnityEngine.EventSystems.BaseInput, IO.IInput
    {
        public static TestInput Instance { get; private set; }

        /// <summary>
        /// Holds a value plus a Use flag; the value stays readable after Release, and only the flag
        /// is cleared.
        /// </summary>
        private class MockData<T>
        {
            protected T Value;

            public bool Use { get; private set; }

            public T GetValue() => Value;

            public virtual void Release() => Use = false;

            protected void Mock() => Use = true;

            protected MockData()
            {
            }

            public MockData(T value)
            {
                Value = value;
            }

            public void Mock(T value)
            {
                Value = value;
                Mock();
            }
        }

        /// <summary>
        /// Touch is a struct, so each field is written on the stored Value field itself rather than
        /// on a copy.
        /// </summary>
        private class TouchMockData : MockData<Touch>
        {
            public void Mock(Vector2 position, TouchPhase phase)
            {
                Value.position = position;
                Value.rawPosition = position;
                Value.phase = phase;
                Value.radius = 1;
                Value.tapCount = 1;
                // Computed after position was overwritten, so this is always zero.
                Value.deltaPosition = Value.position - position;
                Mock();
            }

            public void Mock(Vector2 position, Vector2 delta, TouchPhase phase)
            {
                Value.position = position;
                Value.rawPosition = position;
                Value.phase = phase;
                Value.radius = 1;
                Value.tapCount = 1;
                Value.deltaPosition = delta;
                Mock();
            }

            public void MockEnded()
            {
                Value.phase = TouchPhase.Ended;
                Value.radius = 0;
                Value.tapCount = 0;
                Value.deltaPosition = Vector2.zero;
                Mock();
            }

            public override void Release()
            {
                Value.phase = TouchPhase.Ended;
                Value.radius = 0;
                Value.tapCount = 0;
                Value.deltaPosition = Vector2.zero;
                base.Release();
            }

            public bool IsDownThisFrame() => Value.phase == TouchPhase.Began;

            public bool IsUpThisFrame() => Value.phase == TouchPhase.Ended || Value.phase == TouchPhase.Canceled;

            public Vector2 Position => Value.position;
        }

        private readonly TouchMockData _mockTouch = new TouchMockData();

        /// <summary>
        /// Frames the touch stays at the start point before it begins moving.
        /// </summary>
        private const int DragHoldFrames = 3;

        public bool IgnoreNativeInput { get; set; }

        protected override void Awake()
        {
            Instance = this;
            base.Awake();
        }

        /// <summary>
        /// Sequence: Began at from for one frame, then DragHoldFrames frames of Moved at from, then
        /// a linear DOTween run of Moved positions toward to, then one Ended frame and a release.
        /// With isSpeedBased true, DOTween reads time as a speed instead of a duration.
        /// </summary>
        public IEnumerator DragDropSimulation(Vector2 from, Vector2 to, float time, bool isSpeedBased)
        {
            _mockTouch.Mock(from, TouchPhase.Began);

            yield return null;

            for (var i = 0; i < DragHoldFrames; i++)
            {
                MockMove(from);

                yield return null;
            }

            Vector2 GetTargetPos() => _mockTouch.Position;

            void MockMove(Vector2 value)
            {
                _mockTouch.Mock(value, TouchPhase.Moved);
            }

            // The getter reads the mock position, so the tween starts where the touch currently
            // is, which is from after the hold frames.
            yield return DOTween.To(GetTargetPos, MockMove, to, time).SetSpeedBased(isSpeedBased).SetEase(Ease.Linear)
                .Play().WaitForCompletion();

            _mockTouch.MockEnded();

            yield return null;

            Release();
        }

        /// <summary>
        /// Began and Ended are each held across an end-of-frame wait, so the input module sees a
        /// press on one frame and a release on the next before Use is cleared.
        /// </summary>
        public IEnumerator ClickSimulation(Vector2 pos)
        {
            yield return new WaitForEndOfFrame();

            _mockTouch.Mock(pos, Vector2.zero, TouchPhase.Began);

            yield return new WaitForEndOfFrame();

            _mockTouch.MockEnded();

            yield return new WaitForEndOfFrame();

            Release();
        }

        public void Release()
        {
            _mockTouch.Release();
        }

        /// <summary>
        /// The mock wins over IgnoreNativeInput; with neither set, real touches are counted.
        /// </summary>
        public override int touchCount
        {
            get
            {
                if (_mockTouch.Use)
                {
                    return 1;
                }

                if (IgnoreNativeInput)
                {
                    return 0;
                }

                return base.touchCount;
            }
        }

        public override bool touchSupported
        {
            get
            {
                if (_mockTouch.Use)
                {
                    return true;
                }

                return base.touchSupported;
            }
        }

        public override bool mousePresent
        {
            get
            {
                if (_mockTouch.Use)
                {
                    return false;
                }

                return base.mousePresent;
            }
        }

        public override Touch GetTouch(int index)
        {
            if (!_mockTouch.Use)
            {
                return base.GetTouch(index);
            }

            return _mockTouch.GetValue();
        }

        /// <summary>
        /// Only button 0 is mocked; it reads as held while the touch is in any phase other than
        /// Ended or Canceled.
        /// </summary>
        public override bool GetMouseButton(int button)
        {
            if (button == 0 && _mockTouch.Use)
            {
                return !_mockTouch.IsUpThisFrame();
            }

            if (IgnoreNativeInput)
            {
                return false;
            }

            return base.GetMouseButton(button);
        }

        public override bool GetMouseButtonDown(int button)
        {
            if (button == 0 && _mockTouch.Use)
            {
                return _mockTouch.IsDownThisFrame();
            }

            if (IgnoreNativeInput)
            {
                return false;
            }

            return base.GetMouseButtonDown(button);
        }

        public override bool GetMouseButtonUp(int button)
        {
            if (button == 0 && _mockTouch.Use)
            {
                return _mockTouch.IsUpThisFrame();
            }

            if (IgnoreNativeInput)
            {
                return false;
            }

            return base.GetMouseButtonUp(button);
        }

        /// <summary>
        /// With IgnoreNativeInput set and no mock active, the last mock position is still reported.
        /// </summary>
        public override Vector2 mousePosition => IgnoreNativeInput || _mockTouch.Use ? _mockTouch.Position : base.mousePosition;

    }
}
