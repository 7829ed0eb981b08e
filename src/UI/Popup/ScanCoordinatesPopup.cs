/*
 * Plays a scan animation for one set of galactic coordinates, then reveals the resources the scan
 * granted. Start plays the galaxy intro, sends the scan request and starts a coroutine that waits
 * until both the result event has arrived and the intro has finished. The result creates one
 * hidden target point per granted resource. The scan sequence then sweeps crosshair lines down to
 * each point, and when it completes, the reveal sequence shows each resource panel, pausing for a
 * ship preview on ship schemes. A click skips straight to the reveal once the result is in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using GalaxyExploration;
using GameResources;
using Data;
using UI.GalacticExploration;
using UI.ShipInfo;
using UI.Icons;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Events.Purchase;

namespace UI.Popup
{
    public class ScanCoordinatesPopup : Popup, IPointerClickHandler
    {
        /// <summary>
        /// Wraps an image with its RectTransform, so position, alpha, activity and tweens all go
        /// through one handle.
        /// </summary>
        private class Icon
        {
            public readonly Image Image;
            public readonly RectTransform Transform;

            public Icon(Image image)
            {
                Image = image;
                Transform = image.GetComponent<RectTransform>();
            }
            
            public Vector2 anchoredPosition
            {
                get => Transform.anchoredPosition;
                set => Transform.anchoredPosition = value;
            }
            
            public float x => anchoredPosition.x;
            public float y => anchoredPosition.y;
            
            public float alpha
            {
                get => Image.color.a;
                set => Image.SetAlpha(value);
            }

            public void SetActive(bool isActive) => Image.gameObject.SetActive(isActive);

            /// <summary>
            /// Fade and scale run together with the same duration and sine easing, so the image
            /// grows or shrinks while it fades.
            /// </summary>
            public Tween DOScaleAndFade(float endScale, float endFade, float duration) => DOTween.Sequence()
                .Append(Image.DOFade(endFade, duration).SetEase(Ease.InOutSine))
                .Join(Transform.DOScale(endScale, duration).SetEase(Ease.InOutSine));
        }
        
        [SerializeField] private float _fadeDuration = 0.5f;
        [SerializeField] private float _galacticScale = 1.3f;
        [SerializeField] private float _galacticScaleDuration = 0.5f;
        [SerializeField] private float _galacticShowDuration = 2f;
        
        /// <summary>
        /// Pause before each non-rare resource is revealed; rare resources use _rareResourceDelay
        /// and _showRareResourceDuration instead.
        /// </summary>
        [SerializeField] private float _resourceDelay;
        [SerializeField] private float _linesScanPointDuration = 1.5f;
        [SerializeField] private float _targetingOnPointDuration = 1f;
        [SerializeField] private float _targetingOnPointStartScale = 2f;
        [SerializeField] private float _targetingOnPointShowDuration = 0.5f;
        [SerializeField] private float _targetingBlinkPointScale = 0.8f;
        [SerializeField] private float _targetingBlinkPointInterval = 0.25f;

        [SerializeField] private float _onCompleteEffectDuration = 0.5f;
        [SerializeField] private float _gameResourcesShowDuration = 2f;
        [SerializeField] private float _showBackgroundsListDuration = 1f;
        [SerializeField] private float _blinkResourceDuration = 0.5f;
        [SerializeField] private float _showResourceDuration = 0.1f;
        [SerializeField] private float _showRareResourceDuration = 0.5f;
        [SerializeField] private float _rareResourceDelay = 0.66f;
        
        [SerializeField] private Image _background;

        [SerializeField] private RectTransform _galacticImage;
        [SerializeField] private Image _horizontalLine;
        [SerializeField] private Image _verticalLine;
        
        [SerializeField] private Transform _targetsRoot;
        [SerializeField] private Image _targetPointPrefab;

        [SerializeField] private Image _targetingImage;
        [SerializeField] private Image _targetingBlinkPoint;
        [SerializeField] private CanvasGroup _onCompleteEffect;
        [SerializeField] private Text _wereFoundText;
        [SerializeField] private Button _closeButton;

        [SerializeField] private RectTransform _gameResourcesRoot;
        [SerializeField] private AnimatedGameResourcePanel _gameResourcePrefab;
        
        [SerializeField] private GameObject _skipAnimationLabel;
        [SerializeField] private GameObject _content;

        [SerializeField] private FlightOfShipWithSchemesPanel _flightOfShipWithSchemes;

        [Inject] private IInstantiator _instantiator;
        [Inject] private GalaxyExplorationService _galaxyExplorationService;
        [Inject] private GalaxyRenderer _galaxyRenderer;
        [Inject] private GameResourceService _gameResourceService; 
        
        [Inject] private readonly Settings _settings;

        private Sequence _showGalaxySequence;
        private Sequence _scanTargetsSequence;
        private Sequence _showGameResourcesSequence;
        
        private Icon _scanDot;
        private Icon _scanSquare;
        private Icon _horizontal;
        private Icon _vertical;

        /// <summary>
        /// Holds one target point per granted resource, sorted from the top of the galaxy image
        /// down once all are created, so the scan visits them in that order.
        /// </summary>
        private List<Icon> _scanPoints = new List<Icon>();
        /// <summary>
        /// Maps each granted resource to its panel, so the reveal can look up a panel by its
        /// resource.
        /// </summary>
        private readonly Dictionary<GameResource, AnimatedGameResourcePanel> _gameResources = new Dictionary<GameResource, AnimatedGameResourcePanel>();
        
        private GalacticCoordinatesSettings _coordinateSettings;
        
        private long _coordinatesId;
        /// <summary>
        /// Set by the result event; together with the intro finishing, it releases the waiting
        /// coroutine.
        /// </summary>
        private bool _responseTaken;
        /// <summary>
        /// True only between the result arriving and the reveal starting; SkipScan does nothing
        /// while it is false.
        /// </summary>
        private bool _skipAvailable;
        /// <summary>
        /// Kept so SkipScan can stop the wait before the wait builds the scan sequence.
        /// </summary>
        private IEnumerator _waitForResponseToStartSequenceAfter;
        private CanvasGroup _parentPopupCanvasGroup;
        /// <summary>
        /// Ship scheme icon hidden while its ship preview plays; it is shown again when the preview
        /// closes.
        /// </summary>
        private ShipSchemeIcon _currentShipSchemeIcon;

        private void Awake()
        {
            _closeButton.onClick.AddListener(Close);
            // The result handler is attached here, before Start sends the scan request, so the
            // handler is in place whenever the result event is raised.
            EventManager.Attach<ScanCoordinatesResultTakenEvent>(OnScanCoordinatesResultTakenEvent);
            _scanDot = new Icon(_targetingBlinkPoint);
            _scanSquare = new Icon(_targetingImage);
            _horizontal = new Icon(_horizontalLine);
            _vertical = new Icon(_verticalLine);
            EventManager.Attach<EndSceneChangingEvent>(OnSceneChanged);
            // Escape closing stays off until the last step of the reveal sequence turns it back
            // on.
            CloseOnEscapePressed = false;
        }

        private void Start()
        {
            // The close button stays hidden until the last step of the reveal sequence.
            _closeButton.gameObject.SetActive(false);
            
            _showGalaxySequence = CreateShowGalaxySequence().Play();
            // The request goes out while the intro plays and uses the id and settings stored by
            // SetGalacticCoordinates, so that method must run before Start.
            _galaxyExplorationService.ScanCoordinates(_coordinatesId, _coordinateSettings);
            
            _waitForResponseToStartSequenceAfter = WaitForResponseToStartSequenceAfter();
            StartCoroutine(_waitForResponseToStartSequenceAfter);
            // Rendering is registered against this popup and stopped in OnDestroy.
            _galaxyRenderer.Render(this, _coordinateSettings);
            _flightOfShipWithSchemes.PreviewClosed += OnCloseShipPreview;
        }

        private void OnDestroy()
        {
            // The intro, scan and reveal sequences are each held in their own field and killed
            // here.
            _showGalaxySequence.SafeKill();
            _scanTargetsSequence.SafeKill();
            _showGameResourcesSequence.SafeKill();
            EventManager.Detach<ScanCoordinatesResultTakenEvent>(OnScanCoordinatesResultTakenEvent);
            _flightOfShipWithSchemes.PreviewClosed -= OnCloseShipPreview;
            _galaxyRenderer.StopRender(this);
            EventManager.Detach<EndSceneChangingEvent>(OnSceneChanged);
        }

        private void OnSceneChanged(EndSceneChangingEvent args) => Close();

        /// <summary>
        /// Runs when the ship preview closes: it restores the popup view, shows the hidden scheme
        /// icon again and resumes the reveal sequence, which paused itself when the preview opened.
        /// </summary>
        private void OnCloseShipPreview()
        {
            SetEnabledShipPreview(false);
            if (_currentShipSchemeIcon != null)
            {
                _currentShipSchemeIcon.SetShipEnabled(true);
            }
            _showGameResourcesSequence.Play();
        }
        
        public void SetParentCanvasGroup(CanvasGroup canvasGroup) => _parentPopupCanvasGroup = canvasGroup;

        /// <summary>
        /// Must be called before Start: it stores the id sent with the scan request and looks up
        /// the settings used for both the request and rendering.
        /// </summary>
        public void SetGalacticCoordinates(GalacticCoordinatesData data)
        {
            _coordinatesId = data.Id;
            _coordinateSettings = _settings.GalaxyExploration.GetCoordinatesSettings(data.SettingsId);
        }

        /// <summary>
        /// Jumps to the final state. It stops the intro and scan sequences and the waiting
        /// coroutine, shows the galaxy at full scale, hides the lines and targeting markers, and
        /// starts the reveal sequence at once.
        /// </summary>
        public void SkipScan()
        {
            if (!_skipAvailable)
            {
                return;
            }

            // Cleared first so that a second click cannot start a second reveal.
            _skipAvailable = false;
            _skipAnimationLabel.SetActive(_skipAvailable);
            _showGalaxySequence.SafeKill();
            _scanTargetsSequence.SafeKill();

            StopCoroutine(_waitForResponseToStartSequenceAfter);
            
            _galacticImage.gameObject.SetActive(true);
            _galacticImage.transform.localScale = Vector3.one * _galacticScale;
            _horizontal.SetActive(false);
            _vertical.SetActive(false);
            _targetsRoot.gameObject.SetActive(false);
            _scanSquare.SetActive(false);
            _scanDot.SetActive(false);
            
            _showGameResourcesSequence = CreateShowResourcesSequence().Play();
        }

        /// <summary>
        /// Any click on the popup counts as a skip request; it is ignored until the result has
        /// arrived.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            SkipScan();
        }

        private IEnumerator WaitForResponseToStartSequenceAfter()
        {
            // Waits for both conditions: a result that arrives early waits for the intro, and a
            // late result holds the scan until it comes.
            yield return new WaitUntil(() => _responseTaken && !_showGalaxySequence.IsActive());
            // The resource reveal starts when targets scanning completes and is held in its own
            // field, so pausing it for the ship preview holds the reveal.
            _scanTargetsSequence = CreateScanTargetsSequence()
                .OnComplete(() => _showGameResourcesSequence = CreateShowResourcesSequence().Play())
                .Play();
        }

        private void OnScanCoordinatesResultTakenEvent(ScanCoordinatesResultTakenEvent args)
        {
            _skipAvailable = true;
            _skipAnimationLabel.SetActive(_skipAvailable);
            // Targets are created before _responseTaken is set, so the scan sequence built after
            // the wait finds all of them.
            SetGrantedResources(args.GrantedResources);
            _responseTaken = true;
        }

        private void SetGrantedResources(IReadOnlyCollection<GameResource> resources)
        {
            var bounds = GetBoundsForTargets();

            // Dividing the height into count plus one bands places one target on each inner band
            // boundary. For example, a height of 400 with three resources gives bands of 100, with
            // targets at yMin plus 100, 200 and 300.
            var resourceCount = resources.Count + 1;
            var segmentHeight = (bounds.yMax - bounds.yMin) / resourceCount;
            var i = 1;
            // One random upward shift is shared by all targets, at most 0.8 of a band divided by
            // the band count; in the example above, that is up to 20 units.
            var offsetForRareResources = Random.Range(0f, 0.8f) * segmentHeight / resourceCount;
            
            foreach (var resource in resources)
            {
                var animatedPanel =
                    _instantiator.InstantiatePrefabForComponent<AnimatedGameResourcePanel>(_gameResourcePrefab,
                        _gameResourcesRoot);
                animatedPanel.SetSettings(resource);
                // Resources must be distinct under GameResource equality, as Dictionary.Add throws
                // on a repeated key.
                _gameResources.Add(resource, animatedPanel);
                
                // X is random across the image width; Y is the band boundary for this resource.
                var pos = new Vector2(Random.Range(bounds.xMin, bounds.xMax), bounds.yMin + segmentHeight * i + offsetForRareResources);
                // Points start transparent and become visible when the scan reaches them.
                var targetPoint = new Icon(Instantiate(_targetPointPrefab, _targetsRoot)) {anchoredPosition = pos, alpha = 0f};
                _scanPoints.Add(targetPoint);

                i++;
            }

            // Sorted by descending y so index 0 is the highest point, matching a scan that starts
            // at the top edge.
            _scanPoints = _scanPoints.OrderByDescending(x => x.y).ToList();
        }

        /// <summary>
        /// Fades the background in, enlarges the galaxy image to _galacticScale, then holds for
        /// _galacticShowDuration; the wait coroutine starts the scan only after this ends.
        /// </summary>
        private Sequence CreateShowGalaxySequence() => DOTween.Sequence()
            .Append(_background.DOFade(1f, _fadeDuration))
            .Append(_galacticImage.transform.DOScale(_galacticScale, _galacticScaleDuration))
            .AppendInterval(_galacticShowDuration);

        private Sequence CreateScanTargetsSequence()
        {
            var seq = DOTween.Sequence();
            var bounds = GetBoundsForTargets();
            // The lines' current alpha is read now, before the first callback zeroes it, and is
            // used as the fade-in target.
            var endAlpha = _vertical.alpha;
            // At the start, the horizontal line moves to the top edge and the vertical line to the
            // left edge, both made invisible before they fade in.
            seq.AppendCallback(() =>
            {
                _horizontal.anchoredPosition = new Vector2(_horizontal.x, bounds.yMax);
                _vertical.anchoredPosition = new Vector2(bounds.xMin, _vertical.y);
                _horizontal.alpha = 0f;
                _vertical.alpha = 0f;
            });
            seq.Join(_horizontal.Image.DOFade(endAlpha, _fadeDuration));
            seq.Join(_vertical.Image.DOFade(endAlpha, _fadeDuration));

            for (var i = 0; i < _scanPoints.Count; i++)
            {
                // Each leg starts where the previous target was found; the first starts at the top
                // edge.
                var yPos = i <= 0 ? bounds.yMax : _scanPoints[i - 1].y;
                AppendSequenceToFoundTarget(seq, yPos, _scanPoints[i]);
            }
            // Both lines fade out after the last target.
            seq.Append(_horizontal.Image.DOFade(0f, _fadeDuration));
            seq.Join(_vertical.Image.DOFade(0f, _fadeDuration));
            return seq;
        }

        /// <summary>
        /// Builds the reveal. Skip is disabled, every panel's background is shown, and the
        /// completion effect and found text fade in. Each resource item is then blinked in turn,
        /// with longer timing for rare ones, and the final callback allows closing by button or
        /// Escape.
        /// </summary>
        private Sequence CreateShowResourcesSequence()
        {
            var seq = DOTween.Sequence();
            seq.AppendCallback(() =>
            {
                _skipAvailable = false;
                _skipAnimationLabel.SetActive(_skipAvailable);
            });
            
            foreach (var resource in _gameResources.Values)
            {
                // These callbacks sit back to back with no interval between them, so all
                // backgrounds start at the same moment.
                seq.AppendCallback(() => resource.BlinkAndShowBackground(_gameResourcesShowDuration));
            }
            
            seq.Append(_onCompleteEffect.DOFade(1f, _onCompleteEffectDuration));
            seq.Append(_wereFoundText.DOFade(1f, _gameResourcesShowDuration));
            seq.AppendInterval(_showBackgroundsListDuration);
            foreach (var resource in _gameResources.Keys)
            {
                var resourceData = _gameResourceService.GetResourceVisualData(resource);
                // Rare resources use the rare delay and show time; every other rarity uses the
                // common ones.
                var delay = resourceData.RareType == RareType.Rare ? _rareResourceDelay : _resourceDelay;
                var showDuration = resourceData.RareType == RareType.Rare ? _showRareResourceDuration : _showResourceDuration;
                seq.AppendInterval(delay);
                seq.AppendCallback(() => _gameResources[resource].BlinkAndShowItem(_blinkResourceDuration));
                // Waits out the blink plus the show time before moving to the next resource.
                seq.AppendInterval(_blinkResourceDuration + showDuration);
                // SHOW SHIP PREVIEW
                if (resource.GameResourceType == GameResourceType.ShipScheme)
                {
                    // Init
                    var shipSchemeIcon = _gameResources[resource].GetComponentInChildren<ShipSchemeIcon>(true);
                    if (shipSchemeIcon != null)
                    {
                        // The ship picture is hidden when the sequence is built, well before this
                        // resource's turn comes.
                        shipSchemeIcon.SetShipEnabled(false);
                    }

                    // When reached, this opens the preview for the scheme and pauses the sequence
                    // from inside its own callback; OnCloseShipPreview resumes it.
                    seq.AppendCallback(() =>
                    {
                        _currentShipSchemeIcon = shipSchemeIcon;
                        SetEnabledShipPreview(true);
                        _flightOfShipWithSchemes.StartShipFlow(resource.ItemId);
                        seq.Pause();
                    });
                }
            }

            seq.AppendCallback(() =>
            {
                CloseOnEscapePressed = true;
                _closeButton.gameObject.SetActive(true);
            });
            return seq;
        }

        /// <summary>
        /// Turning the preview on hides the popup background, content and parent popup and shows
        /// the flight panel; turning it off reverses each step.
        /// </summary>
        private void SetEnabledShipPreview(bool enable)
        {
            _background.SetAlpha(enable ? 0 : 1);
            _content.SetActive(!enable);
            _flightOfShipWithSchemes.gameObject.SetActive(enable);
            if (_parentPopupCanvasGroup != null)
            {
                _parentPopupCanvasGroup.alpha = enable ? 0f : 1f;
            }
        }

        /// <summary>
        /// Moves the horizontal line to the point's y with linear easing and the vertical line to
        /// its x over the same time, so the crosshair meets at the point.
        /// </summary>
        private void AppendSequenceToScanPoint(Sequence sequence, Vector2 pos, float duration)
        {
            sequence.Append(_horizontal.Transform.DOAnchorPosY(pos.y, duration).SetEase(Ease.Linear));
            sequence.Join(_vertical.Transform.DOAnchorPosX(pos.x, duration));
        }

        /// <summary>
        /// Adds one leg from prevScanY down to the target: one or two random stops at equal steps
        /// in between, then the target itself. The targeting square, the blinking dot and the
        /// target point's appearance follow.
        /// </summary>
        private void AppendSequenceToFoundTarget(Sequence sequence, float prevScanY, Icon scanPoint)
        {
            // Unity's integer Random.Range excludes the maximum, so this is 1 or 2.
            var randomPointsCount = Random.Range(1, 3);
            // Time per stop: with the default 1.5 and two stops, 1.5 / 2 + 1 gives 1.75 seconds.
            var segmentDuration = _linesScanPointDuration / randomPointsCount + 1f;
            var randomPositions = new List<Vector2>();
            var bounds = GetBoundsForTargets();
            // Negative when moving down. For example, going from 300 to 100 with two stops gives
            // about -66.7, placing stops near 233.3 and 166.7.
            var segmentHeight = (scanPoint.y - prevScanY) / (randomPointsCount + 1);

            for (var i = 0; i < randomPointsCount; i++)
            {
                var segment = i + 1;
                var pos = new Vector2(Random.Range(bounds.xMin, bounds.xMax), prevScanY + segmentHeight * segment);
                randomPositions.Add(pos);
            }

            // Sorting keeps the stops in top-down order, and the target is added last so the
            // crosshair ends on it.
            randomPositions = randomPositions.OrderByDescending(x => x.y).ToList();
            randomPositions.Add(scanPoint.anchoredPosition);
            foreach (var pos in randomPositions)
            {
                AppendSequenceToScanPoint(sequence, pos, segmentDuration);
            }

            // Puts the targeting square on the target, transparent and at its start scale, before
            // it shrinks to 1 while fading in.
            sequence.AppendCallback(() =>
            {
                _scanDot.SetActive(false);
                _scanSquare.anchoredPosition = scanPoint.anchoredPosition;
                _scanSquare.alpha = 0f;
                _scanSquare.Transform.localScale = Vector2.one * _targetingOnPointStartScale;
            });
            sequence.Append(_scanSquare.DOScaleAndFade(1f, 1f, _targetingOnPointDuration));
            sequence.Append(GetDotBlinkingTween());
            sequence.Append(GetScanPointAppearTween(scanPoint));
        }

        /// <summary>
        /// The looping scale tween runs outside the parent sequence, which only holds the interval,
        /// so the final callback kills it by target after _targetingOnPointShowDuration.
        /// </summary>
        private Tween GetDotBlinkingTween() => DOTween.Sequence()
            .AppendCallback(() =>
            {
                _scanDot.SetActive(true);
                _scanDot.Transform.localScale = Vector3.one;
                _scanDot.Transform.DOScale(_targetingBlinkPointScale, _targetingBlinkPointInterval).SetLoops(-1).Play();
            })
            .AppendInterval(_targetingOnPointShowDuration)
            .AppendCallback(() => _scanDot.Transform.DOKill());

        /// <summary>
        /// Scales and fades the point in, holds, then hides the targeting square and sets the point
        /// fully visible.
        /// </summary>
        private Tween GetScanPointAppearTween(Icon scanPoint) => DOTween.Sequence()
            .Append(scanPoint.DOScaleAndFade(1f, 1f, _targetingOnPointShowDuration))
            .AppendInterval(_targetingOnPointShowDuration)
            .AppendCallback(() =>
            {
                _scanSquare.alpha = 0f;
                scanPoint.alpha = 1f;
            });

        /// <summary>
        /// Local rect of the galaxy image; target positions and scan stops are all placed within
        /// it.
        /// </summary>
        private Rect GetBoundsForTargets() => _galacticImage.rect;
    }
}
