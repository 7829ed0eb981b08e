/*
 * Displays live debug statistics. Callers register a named getter, and each one gets a UI row
 * spawned from _linePrefab under _container. Every frame Update samples all getters into
 * per-counter ring buffers and writes a formatted string to the matching row. Counters are held in
 * a list for the per-frame loop and in two id-keyed dictionaries for lookup and row cleanup, and
 * register and deregister keep all three in step. The object is active only while at least one
 * counter is registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugCounter : MonoBehaviour
{
    /// <summary>
    /// Iteration order for Update. It holds the same counters as _registeredCounters, so
    /// deregistration must remove from both.
    /// </summary>
    private readonly List<ICounter> _counters = new List<ICounter>();
    /// <summary>
    /// Keyed by the id given at registration. It is used to reject duplicate ids and to find the
    /// counter when deregistering.
    /// </summary>
    private readonly Dictionary<string, ICounter> _registeredCounters = new Dictionary<string, ICounter>();
    /// <summary>
    /// Row object per id, kept so deregistration can destroy the UI row along with the counter.
    /// </summary>
    private readonly Dictionary<string, GameObject> _counterLines = new Dictionary<string, GameObject>();

    [SerializeField]
    private DebugCounterLine _linePrefab;

    [SerializeField]
    private RectTransform _container;

    [SerializeField]
    private Canvas _canvas;

    private int _index;
    /// <summary>
    /// Set in OnDestroy so that register and deregister calls arriving afterwards return without
    /// touching UI.
    /// </summary>
    private bool _isDestroyed;


    /// <summary>
    /// A repeated id is ignored and the first counter keeps its row. The counter's output is bound
    /// straight to the new row's SetValue, so each UpdateValues call rewrites that row's text with
    /// no further lookup.
    /// </summary>
    private void RegisterCounter(string id, ICounter counter)
    {
        if (_isDestroyed)
        {
            return;
        }

        if (_registeredCounters.ContainsKey(id))
        {
            return;
        }

        DebugCounterLine line = Instantiate(_linePrefab, _container);
        line.SetName(id);

        // Must happen before the counter joins _counters, since UpdateValues calls the output
        // without a null check.
        counter.SetOutput(line.SetValue);

        _counterLines[id] = line.gameObject;

        _registeredCounters[id] = counter;
        _counters.Add(counter);

        if (this != null && gameObject != null)
        {
            gameObject.SetActive(_counters.Count != 0);
        }
    }

    public void RegisterFloatCounter(string id,
        Func<float> getter,
        bool calcAvg = true,
        bool calcMin = true,
        bool calcMax = true)
    {
        RegisterCounter(id, new FloatCounter(getter, calcAvg, calcMin, calcMax));
    }

    public void RegisterIntCounter(string id,
        Func<int> getter,
        bool calcAvg = true,
        bool calcMin = true,
        bool calcMax = true)
    {
        RegisterCounter(id, new IntCounter(getter, calcAvg, calcMin, calcMax));
    }

    /// <summary>
    /// Unknown ids are ignored. Unity's null check on the row skips Destroy when that object has
    /// already been destroyed.
    /// </summary>
    public void DeregisterCounter(string id)
    {
        if (_isDestroyed)
        {
            return;
        }

        if (!_registeredCounters.ContainsKey(id))
        {
            return;
        }

        ICounter counter = _registeredCounters[id];

        _counters.Remove(counter);
        _registeredCounters.Remove(id);

        GameObject line = _counterLines[id];

        if (line != null)
        {
            Destroy(line);
        }

        _counterLines.Remove(id);

        // Deactivating after the last counter is removed also stops Update, so neither sampling
        // nor the F3 toggle runs until a counter is registered again.
        if (this != null && gameObject != null)
        {
            gameObject.SetActive(_counters.Count != 0);
        }
    }

    /// <summary>
    /// F3 only hides or shows the canvas. Counters keep sampling every frame either way, so their
    /// buffers stay current while hidden.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F3))
        {
            _canvas.enabled = !_canvas.enabled;
        }

        for (_index = 0; _index < _counters.Count; _index++)
        {
            _counters[_index].UpdateValues();
        }
    }

    private void OnDestroy()
    {
        _isDestroyed = true;
    }

    /// <summary>
    /// Keeps a fixed-size ring buffer of the last frameRange samples and builds a one-line summary:
    /// the current value, then an optional average, minimum and maximum. Subclasses supply the
    /// statistics and may override Format.
    /// </summary>
    private abstract class BaseCounter<T> : ICounter where T : struct, IComparable<T>, IEquatable<T>
    {
        protected const int DefaultFrameRange = 30; // 1s @ 30 FPS

        private readonly StringBuilder _builder = new StringBuilder();
        private readonly bool _calcAvg;
        private readonly bool _calcMin;
        private readonly bool _calcMax;
        private readonly Func<T> _getter;

        private Action<string> _output;
        private int _index;

        protected readonly T[] LastValues;

        protected BaseCounter(Func<T> getter, bool calcAvg = true, bool calcMin = true, bool calcMax = true, int frameRange = DefaultFrameRange)
        {
            frameRange = Mathf.Max(1, frameRange);

            _calcAvg = calcAvg;
            _calcMin = calcMin;
            _calcMax = calcMax;
            // Slots start at default(T), which is zero for these numeric types, and count toward
            // average, minimum and maximum until overwritten. For the first frameRange updates, a
            // counter that always reads 50 shows min 0 and a lower average.
            LastValues = new T[frameRange];
            _getter = getter;
        }

        public void SetOutput(Action<string> output)
        {
            _output = output;
        }

        /// <summary>
        /// Writes the new sample at _index, then advances it and wraps to 0 at the end. With 30
        /// slots, the 30th call writes slot 29 and resets _index to 0. The summary is pushed to the
        /// output on every call.
        /// </summary>
        public void UpdateValues()
        {
            LastValues[_index] = _getter();
            _index++;

            if (_index >= LastValues.Length)
            {
                _index = 0;
            }

            _output(GetValues());
        }

        /// <summary>
        /// With all three flags on, a float counter gives for example "12.0 | avg: 10.5 | min: 5.0
        /// | max: 15.0". The StringBuilder is reused across frames.
        /// </summary>
        private string GetValues()
        {
            _builder.Clear();

            _builder.Append(GetCurrentString());
            if (_calcAvg)
            {
                _builder.Append(" | ");
                _builder.Append("avg: ");
                _builder.Append(GetAverageString());
            }
            if (_calcMin)
            {
                _builder.Append(" | ");
                _builder.Append("min: ");
                _builder.Append(GetMinimumString());
            }
            if (_calcMax)
            {
                _builder.Append(" | ");
                _builder.Append("max: ");
                _builder.Append(GetMaximumString());
            }

            return _builder.ToString();
        }

        private T GetCurrent()
        {
            // _index points at the next slot to write, so the latest sample sits one slot behind
            // it. Adding Length before the modulo handles _index 0, e.g. (0 + 30 - 1) % 30 = 29.
            return LastValues[(_index + LastValues.Length - 1) % LastValues.Length];
        }

        protected virtual string Format(T input)
        {
            return input.ToString();
        }

        private string GetCurrentString()
        {
            return Format(GetCurrent());
        }

        protected abstract T GetAverage();

        private string GetAverageString()
        {
            return Format(GetAverage());
        }

        protected abstract T GetMinimum();

        private string GetMinimumString()
        {
            return Format(GetMinimum());
        }

        protected abstract T GetMaximum();

        private string GetMaximumString()
        {
            return Format(GetMaximum());
        }
    }

    private class FloatCounter : BaseCounter<float>
    {
        protected override float GetAverage()
        {
            return LastValues.Average();
        }

        protected override float GetMinimum()
        {
            return LastValues.Min();
        }

        protected override float GetMaximum()
        {
            return LastValues.Max();
        }

        protected override string Format(float input)
        {
            return input.ToString("F1");
        }

        public FloatCounter(Func<float> getter, bool calcAvg = true, bool calcMin = true, bool calcMax = true, int frameRange = DefaultFrameRange) :
            base(getter, calcAvg, calcMin, calcMax, frameRange)
        {
        }
    }

    private class DoubleCounter : BaseCounter<double>
    {
        protected override double GetAverage()
        {
            return LastValues.Average();
        }

        protected override double GetMinimum()
        {
            return LastValues.Min();
        }

        protected override double GetMaximum()
        {
            return LastValues.Max();
        }

        protected override string Format(double input)
        {
            return input.ToString("F1");
        }

        public DoubleCounter(Func<double> getter, bool calcAvg = true, bool calcMin = true, bool calcMax = true, int frameRange = DefaultFrameRange) :
            base(getter, calcAvg, calcMin, calcMax, frameRange)
        {
        }
    }

    private class IntCounter : BaseCounter<int>
    {
        protected override int GetAverage()
        {
            // Average returns a double that the cast truncates toward zero, so 2.9 becomes 2.
            return (int)LastValues.Average();
        }

        protected override int GetMinimum()
        {
            return LastValues.Min();
        }

        protected override int GetMaximum()
        {
            return LastValues.Max();
        }

        public IntCounter(Func<int> getter, bool calcAvg = true, bool calcMin = true, bool calcMax = true, int frameRange = DefaultFrameRange) :
            base(getter, calcAvg, calcMin, calcMax, frameRange)
        {
        }
    }

    private class LongCounter : BaseCounter<long>
    {
        protected override long GetAverage()
        {
            return (long)LastValues.Average();
        }

        protected override long GetMinimum()
        {
            return LastValues.Min();
        }

        protected override long GetMaximum()
        {
            return LastValues.Max();
        }

        public LongCounter(Func<long> getter, bool calcAvg = true, bool calcMin = true, bool calcMax = true, int frameRange = DefaultFrameRange) :
            base(getter, calcAvg, calcMin, calcMax, frameRange)
        {
        }
    }

    private interface ICounter
    {
        void UpdateValues();

        void SetOutput(Action<string> setter);
    }
}
