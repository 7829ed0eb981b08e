/*
 * Shows an animated help pointer in two modes: a looping pulse over a target, and a repeating move
 * from a source to a target. Both modes share one DOTween sequence in _sequence and the same
 * Transform and Image, so starting either mode replaces the running animation. While _scaling is
 * set, Update ignores clicks; otherwise a left click ends a drag through StopDrag. Start caches
 * _transform and hides the object, so methods that touch _transform rely on Start having run.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using Extensions;
using Utils;

using Zenject;

public class HelpModuleDrag : NonPersistentSingleton<HelpModuleDrag>
{
    [SerializeField] private Image _image;

    [Inject] private IO.IInput _input;

    private Transform _transform;

    private Sequence _sequence;
    private bool _scaling;
    private bool _dragging;

    public bool IsDragging() => _dragging;

    public void ScaleAtPosition(GameObject target) { StartScalingSequence(target.GetComponent<Transform> ()); }
    public void ScaleAtPosition(Component target) { StartScalingSequence(target.GetComponent<Transform> ()); }

    /// <summary>
    /// Turns the image 180 degrees around z before pulsing; no method here resets that rotation, so
    /// later pulses and drags keep it.
    /// </summary>
    public void ScaleAtPositionRotateHead(GameObject target)
    {
        _image.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
        StartScalingSequence(target.GetComponent<Transform>());
    }

    public void EndScalingSequence()
    {
        // Does nothing unless a pulse is running. The sequence is only paused here; the next start
        // call kills it before building a new one.
        if (!_scaling) return;
        _sequence?.Pause();
        _scaling = false;
        gameObject.SetActive(false);
    }

    private void StartScalingSequence(Transform target)
    {
        _sequence.SafeKill();

        // Clears _dragging so a later StartDrag is accepted, and restores full white color and
        // unit scale before the tween begins.
        _scaling = true;
        _dragging = false;
        gameObject.SetActive(true);
        _image.color = new Color(1f, 1f, 1f, 1f);
        _transform.localScale = Vector3.one;

        // Scales from 1 to 0.5 over 0.8 s and back, looping forever in yoyo, so one full pulse
        // takes 1.6 s. The position is copied from the target on start and after each half step,
        // every 0.8 s, so a moving target is followed in steps.
        _sequence = DOTween.Sequence()
            .Append(_transform.DOScale(0.5f, 0.8f).SetEase(Ease.InOutSine))
            .SetLoops(-1, LoopType.Yoyo)
            .OnStart(UpdateTargetPosition)
            .OnStepComplete(UpdateTargetPosition)
            .Play();

        void UpdateTargetPosition()
        {
         // The target may be destroyed while the loop runs; Unity's null check on destroyed
         // objects skips the copy then.
         if (target != null && _transform != null)
                PointerHelper.CopyCenterPosition(target, _transform);
        }
    }

    public void StartDrag(Transform source, Transform target)
    {
        // While a drag is already looping, the call is ignored, so the running cycle keeps its
        // first source and target.
        if (_dragging)
            return;

        _dragging = true;
        gameObject.SetActive(true);

        Drag(source, target);
    }

    private void Start()
    {
        _transform = GetComponent<Transform>();
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // Update only runs while the object is active, that is after one of the start calls.
        if (!_input.GetMouseButtonDown(0) || _scaling)
            return;
        
        StopDrag();
    }

    private void Drag(Transform source, Transform target)
    {
        // Each cycle restarts at the source at full size and opacity; OnComplete calls Drag again,
        // so cycles repeat until StopDrag kills the sequence. target.position is read anew each
        // cycle when the move tween is built.
        _transform.position = source.position;
        _transform.localScale = Vector3.one;
        _image.SetAlpha(1);

        _sequence = CreateDragTween(source, target)
            .OnComplete(() => Drag(source, target))
            .Play();
    }

    private void StopDrag()
    {
        _sequence.SafeKill();
        gameObject.SetActive(false);
        _dragging = false;
    }

    private Sequence CreateDragTween(Transform source, Transform target)
    {
        _sequence.SafeKill();

        // One cycle: wait 1 s, shrink to 0.7 by 1.1 s, fade in until 1.5 s. duration is then 1.5,
        // so the scale back to 1 is inserted at 1.1 and runs alongside the fade.
        var tween = DOTween.Sequence()
            .AppendInterval(1f)
            .Append(_transform.DOScale(0.7f, 0.1f))
            .Append(_image.DOFade(1, 0.4f).SetEase(Ease.OutQuad));

        var duration = tween.Duration(false);

        // Then hold until 2.0 s, move to the target until 3.5 s, hold until 4.0 s, fade out until
        // 4.4 s.
        tween.Insert(duration - 0.4f, _transform.DOScale(1, 0.4f).SetEase(Ease.OutQuad))
             .AppendInterval(0.5f)
             .Append(_transform.DOMove(target.position, 1.5f).SetEase(Ease.InOutQuad))
             .AppendInterval(0.5f)
             .Append(_image.DOFade(0, 0.4f).SetEase(Ease.InQuad));

        duration = tween.Duration(false);
        // duration is now 4.4, so the grow to 1.4 starts at 4.0 and overlaps the fade out.
        tween.Insert(duration - 0.4f, _transform.DOScale(1.4f, 0.4f).SetEase(Ease.InQuad));

        return tween;
    }
}
