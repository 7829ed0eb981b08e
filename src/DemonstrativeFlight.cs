/*
 * Plays a scripted fly-by in which the ship follows its own waypoint paths while the camera
 * background follows separate paths, both joined into one DOTween sequence that runs them in
 * parallel. SetCamera must be called before Play, because Play and every helper read _camera.
 * AddShipScreenWaypoint attaches screen-space rect placements to the last ship path, and
 * CreateSequence turns each one into a move-and-scale tween that fits the ship into that rect.
 * Waypoint local positions are multiplied by the ship's grid size, so the same path layout
 * stretches with the ship. Stop and OnDestroy kill whatever flight is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UI;
using UnityEngine;
using Zenject;
using Ease = DG.Tweening.Ease;

public class DemonstrativeFlight : MonoBehaviour
{
    /// <summary>
    /// Each path's first entry also receives the onFirstPartComplete callback when Play runs.
    /// </summary>
    [SerializeField] private List<Path> _waypointsOfShip;
    [SerializeField] private List<Path> _waypointsOfBackground;
    /// <summary>
    /// Added to both grid dimensions, both when the camera is zoomed in Play and when the ship is
    /// fitted into a screen placement.
    /// </summary>
    [SerializeField] private float _paddingOnZoomedIn = 1.5f;
    [SerializeField] private Ship _ship;
    
    [Inject] private DiContainer _instantiator;

    [SerializeField] private Vector3 _finalRotation = Vector3.zero;

    /// <summary>
    /// Holds the running combined sequence, and is null when no flight is playing.
    /// </summary>
    private Sequence _mainSequence;
    private DemonstrativeShipCamera _camera;

    private void OnDestroy() 
    {
        Stop();
    }

    public void SetCamera(DemonstrativeShipCamera newCamera) 
    {
        _camera = newCamera;
    }

    /// <summary>
    /// Returns at once when nothing is playing; otherwise it kills the sequence, passes complete
    /// along, and nulls the field so a repeated call does nothing.
    /// </summary>
    internal void Stop(bool complete = false) 
    {
        if (_mainSequence == null)
        {
            return;
        }

        _mainSequence.SafeKill(complete);
        _mainSequence = null;
    }

    public DemonstrativeFlight AddShipScreenWaypoint(params RectTransform[] points) 
    {
        // Last throws on an empty ship path list. Placements always go to the final path, and the
        // method returns this so calls can be chained.
        _waypointsOfShip.Last().AdditionalWaypoints.AddRange(points);
        return this;
    }

    public void Play(TweenCallback onFirstPartComplete = null, TweenCallback onFlightComplete = null) 
    {
        _mainSequence.SafeKill();

        // The background scale follows the zoom ratio: if the orthographic size goes from 5 to 10,
        // the background localScale doubles.
        var originalSize = _camera.Camera.orthographicSize;        
        var newSize = _camera.SetCameraOrthographicSize(_ship.GridSize.x + _paddingOnZoomedIn, _ship.GridSize.y + _paddingOnZoomedIn);        
        _camera.Background.localScale *= newSize / originalSize;

        // Centres the camera on the ship in X and Y while keeping the camera's own depth.
        SetXYPosition(_camera.transform, _ship.Transform.position);
        
        // This overwrites any earlier callback on the first path, and CreateSequence appends it
        // after that path's tweens.
        _waypointsOfShip.First().OnComplete = onFirstPartComplete;
        // Only the ship is snapped to its first waypoint right away and turned to face along its
        // path; the background is neither snapped nor rotated.
        var shipSequence = CreateSequence(_ship.Transform, _waypointsOfShip, true, true);
        var backgroundSequence = CreateSequence(_camera.Background, _waypointsOfBackground, false);

        // Join starts both sub-sequences at time zero. The clearing callback and onFlightComplete
        // come only after the longer one ends.
        _mainSequence = DOTween.Sequence()
                               .Join(shipSequence)
                               .Join(backgroundSequence)
                               .AppendCallback(() =>
                                {
                                    // _mainSequence is cleared once the flight ends, so a later
                                    // Stop or OnDestroy does nothing.
                                    _mainSequence = null;
                                })
                               .OnComplete(onFlightComplete)
                               .Play();
    }

    private Sequence DOPlaceShipOnScreen(Transform shipTransform, RectTransform placement, float duration)
    {
        var sequence = DOTween.Sequence();

        // The placement's position is read as a screen point, and the ship's own z is kept so the
        // move stays in its plane.
        var destination = _camera.Camera.ScreenToWorldPoint(placement.position);
        destination.z = shipTransform.position.z;

        var shipSize = _ship.GridSize;
        shipSize.x += _paddingOnZoomedIn;
        shipSize.y += _paddingOnZoomedIn;

        var scale = CalculateScale(shipSize, placement);

        sequence.Append(shipTransform.DOMove(destination, duration)).Join(_ship.Transform.DOScale(scale, duration));
        return sequence;
    }

    private float CalculateScale(Vector2 size, RectTransform fitInto) {
        var fitSize = fitInto.rect.size;

        // the permissible area to fit in
        var newHeight = Screen.height / fitSize.y;
        var newWidth = Screen.height / fitSize.x;

        // The larger of the two products decides the scale. Worked example: screen height 1000,
        // rect 200x100, size (6,4) gives 10*4=40 against 5*6=30; with orthographic size 5 and
        // scale factor 1, the result is 5/(0.5*40)=0.25.
        return fitInto.GetScaleFactor() * _camera.Camera.orthographicSize / (.5f * Mathf.Max(newHeight * size.y, newWidth * size.x));
    }

    private Sequence CreateSequence(Transform target, List<Path> paths, bool lookAtNextPoint, bool prepareTarget = false) 
    {
        if (paths.IsNullOrEmpty())
        {
            throw new ArgumentException("Can't create sequence cause paths is null or empty!");
        }
      
        // Keep original scale in mind while performing permanent scale
        var originalScale = target.localScale;

        var sequence = DOTween.Sequence();
        var totalDuration = 0f;

        for (var i = 0; i < paths.Count; i++)
        {
            var settings = paths[i];
            // Recomputed for each path from the ship's current grid size.
            var waypoints = RecalculateWaypoints(settings.Waypoints, _ship.GridSize);
            
            if (prepareTarget && i == 0)
            {
                // Set immediately at build time, before the sequence plays, in addition to the
                // snap callback below.
                target.position = waypoints[0];
            }

            // Every path starts by snapping the target to its first point, so consecutive paths
            // need not join up.
            sequence.AppendCallback(() =>
            {
                target.position = waypoints.First();
            });

            var moveTween =
                target.DOPath(waypoints, settings.Duration, PathType.CatmullRom, mode: PathMode.TopDown2D)
                      .SetEase(Ease.OutSine);

            // Rotates the target along the path, treating its right axis as forward.
            if (lookAtNextPoint)
                moveTween.SetLookAt(0.6f, null, Vector3.right);

            // With PermanentScale the scale jumps instantly before the move. Otherwise the scale
            // tweens over the same duration using EaseType.
            if (settings.PermanentScale)
            {
                sequence.AppendCallback(() =>
                        {
                            target.localScale = originalScale * settings.Scale;
                        })
                        .Append(moveTween);
            }
            else
            {
                sequence.Append(moveTween)
                        .Join(target.DOScale(originalScale * settings.Scale, settings.Duration)
                                    .SetEase(settings.EaseType));
            }

            // totalDuration tracks where the timeline has reached so that placements can be
            // inserted at the correct time.
            totalDuration += settings.Duration;

            for (var j = 0; j < settings.AdditionalWaypoints.Count; j++)
            {
                // Placements play back to back after the path's move. With Duration 1 and two
                // placements, they start at 1 s and 1.5 s.
                var shipAnimation = DOPlaceShipOnScreen(_ship.Transform, settings.AdditionalWaypoints[j], 0.5f);
                sequence.Insert(totalDuration, shipAnimation);

                totalDuration += shipAnimation.Duration();
            }
            
            // The path's callback and then its Delay pause come after its move and any placements.
            sequence.AppendCallback(settings.OnComplete)
                    .AppendInterval(settings.Delay);

            totalDuration += settings.Delay;
        }

        return sequence;
    }
    
    private void SetXYPosition(Transform original, Vector3 pos) {
        var origPos = original.position;
        original.position = new Vector3(pos.x, pos.y, origPos.z);
    }

    private Vector3[] RecalculateWaypoints(IEnumerable<Transform> waypoints, Vector2 shipSize)
    {
        return waypoints.Select((waypoint) => RecalculatePoint(waypoint.localPosition, shipSize)).ToArray();
    }

    /// <summary>
    /// z is dropped, so every point lies at z 0. A local position of (0.5,-1) with grid (6,4)
    /// becomes (3,-4).
    /// </summary>
    private Vector3 RecalculatePoint(Vector3 point, Vector2 sizeInUnits)
    {
        var x = (point.x * sizeInUnits.x);
        var y = (point.y * sizeInUnits.y);
        return new Vector3(x, y);
    }

    [Serializable]
    public class Path 
    {
        /// <summary>
        /// Only each transform's localPosition is read, not its world position.
        /// </summary>
        public List<Transform> Waypoints;

        public Ease EaseType = Ease.Linear;
        
        /// <summary>
        /// Being a property, this is not serialized by Unity and is set only from code.
        /// </summary>
        public TweenCallback OnComplete { get; set; }

        /// <summary>
        /// Multiplier applied to the target's scale as it was when the sequence was built.
        /// </summary>
        public float Scale = 1;

        public float Duration = 1;

        public float Delay = 1;

        public bool PermanentScale;

        /// <summary>
        /// Unity does not serialize properties, so this list starts empty and is filled only
        /// through AddShipScreenWaypoint.
        /// </summary>
        public List<RectTransform> AdditionalWaypoints { get; } = new List<RectTransform>();
    }
}
