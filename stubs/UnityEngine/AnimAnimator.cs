// Stand-in for the engine's UnityEngine.Animator: named states with a length and animation events that fire when the state ends (engine not available here; nothing is animated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, UnscaledTime = 2 }

    // The controller's states are not in the repository: the host registers them with AddState, per Animator.
    public class Animator : Behaviour
    {
        private static readonly List<Animator> _running = new List<Animator>();
        private static bool _hooked;

        private List<StateData> _states = new List<StateData>();
        private Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        [NonSerialized] private StateData _current;
        [NonSerialized] private float _time;
        [NonSerialized] private bool _ended;

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }

        public void AddState(string stateName, float length, params string[] events)
        {
            _states.RemoveAll(s => s.Name == stateName);
            _states.Add(new StateData { Name = stateName, Length = Math.Max(0f, length), Events = events ?? new string[0] });
        }

        // Playing the state that is already current keeps it running, as the engine does.
        public void Play(string stateName)
        {
            if (_current != null && _current.Name == stateName)
            {
                return;
            }
            _current = _states.Find(s => s.Name == stateName) ?? new StateData { Name = stateName, Events = new string[0] };
            _time = 0f;
            _ended = false;
            if (!_hooked)
            {
                _hooked = true;
                EngineLoop.FrameUpdate += Tick;
            }
            if (!_running.Contains(this))
            {
                _running.Add(this);
            }
        }

        public void SetBool(string name, bool value) => _bools[name] = value;

        // Like the engine, an Animator whose object or component is switched off falls back to no state.
        private static void Tick()
        {
            foreach (var animator in _running.ToArray())
            {
                if (animator._destroyed || animator._current == null || !animator.isActiveAndEnabled)
                {
                    animator._current = null;
                    _running.Remove(animator);
                    continue;
                }
                var state = animator._current;
                if (animator._ended)
                {
                    continue;
                }
                var delta = animator.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                animator._time += delta * animator.speed;
                if (animator._time < state.Length)
                {
                    continue;
                }
                animator._ended = true;
                foreach (var eventName in state.Events)
                {
                    if (animator._destroyed)
                    {
                        break;
                    }
                    animator.gameObject.SendMessage(eventName, null, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        [Serializable]
        private sealed class StateData
        {
            public string Name;
            public float Length;
            public string[] Events;
        }
    }
}
