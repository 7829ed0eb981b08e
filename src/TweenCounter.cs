/*
 * Reports DOTween's internal tween counts to a DebugCounter. On Start it reflects private static
 * fields of the TweenManager type and registers three int counters, whose delegates read those
 * fields each time they are polled. OnDestroy deregisters the same three names.
 */
using System;
using System.Reflection;
using DG.Tweening.Core;
using DG.Tweening;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class TweenCounter : MonoBehaviour
{
    [Inject]
    private DebugCounter _debugCounter;
    private FieldInfo _activeTweensField;
    private FieldInfo _totActiveTweensField;
    private FieldInfo _totTweenersField;
    private int ActiveTweensLength()
    {
        // GetValue(null) reads a static field; the cast assumes the field holds a Tween array.
        return ((Tween[])_activeTweensField.GetValue(null)).Length;
    }
    private int TotActiveTweens()
    {
        return (int)_totActiveTweensField.GetValue(null);
    }
    private int TotTweeners()
    {
        return (int)_totTweenersField.GetValue(null);
    }
    void Start()
    {
        // Type.GetType with an assembly-qualified name returns null if no loaded assembly matches
        // it, and the GetField calls below would then throw.
        var type = Type.GetType("DG.Tweening.Core.TweenManager, DOTween, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
        _activeTweensField = type.GetField("_activeTweens",  BindingFlags.Static | BindingFlags.NonPublic);
        _totActiveTweensField = type.GetField("totActiveTweens",  BindingFlags.Static | BindingFlags.NonPublic);
        _totTweenersField = type.GetField("totTweeners",  BindingFlags.Static | BindingFlags.NonPublic);
        _debugCounter.RegisterIntCounter("tweens size", ActiveTweensLength, false, false, false);
        _debugCounter.RegisterIntCounter("tot active", TotActiveTweens, true, true, true);
        _debugCounter.RegisterIntCounter("tot tweeners", TotTweeners, true, true, true);
    }
    void OnDestroy()
    {
        // Names must match the registration strings exactly.
        _debugCounter.DeregisterCounter("tweens size");
        _debugCounter.DeregisterCounter("tot active");
        _debugCounter.DeregisterCounter("tot tweeners");
    }
}
