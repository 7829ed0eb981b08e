/*
 * Plays a timed reveal for a newly reached galaxy. Setup fills the league and galaxy labels,
 * starts the galaxy render and runs the Animation coroutine. Animation chains the title, texture,
 * crosshair, text and square tweens, then fades in the OK button. The _allowClose flag blocks
 * closing until that final fade ends. Awake must run before Setup, because Animation uses the
 * button CanvasGroup cached there.
 */
using System;
using System.Collections;
using DG.Tweening;
using GalaxyExploration;
using Utils.Localization;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class NewGalaxyPopup : Popup
    {
        private const float PartsDuration = 0.5f;
        private const Ease Easing = Ease.InOutSine;

        [SerializeField] private CanvasGroup _textureGroup;
        [SerializeField] private RectTransform _titleText;
        [SerializeField] private Text _galaxyName;
        [SerializeField] private Text _leagueName;
        [SerializeField] private GameObject _dot;
        [SerializeField] private CanvasGroup _crosshairGroup;
        [SerializeField] private RectTransform _point;
        [SerializeField] private RectTransform _scanArea;
        [SerializeField] private RectTransform _squareTransform;
        [SerializeField] private Image _squareImage;
        [SerializeField] private Button _okButton;
        [SerializeField] private Text _okButtonText;

        [Inject] private readonly IRandom _random;
        [Inject] private readonly Settings _settings;
        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly GalaxyRenderer _galaxyRenderer;

        private CanvasGroup _okButtonGroup;
        private bool _allowClose;

        private void Awake()
        {
            _okButton.onClick.AddListener(Close);
            _okButtonGroup = _okButton.GetComponent<CanvasGroup>();
            // The OK label is one random victory text, localized once per popup.
            _okButtonText.text = _localizer.Convert(_settings.victoryTexts.GetRandomItem(_random));
        }

        private void OnDestroy()
        { 
            // Ends the rendering that Setup started for this popup.
            _galaxyRenderer.StopRender(this);
        }

        public NewGalaxyPopup Setup(GalacticCoordinatesSettings settings)
        {
            var number = _settings.LeagueConfig.GetLeagueNumber(settings.LeagueId);
            _leagueName.text = $"{_localizer.Convert("%LEAGUE%")} {number}";
            var coordinatesSettings = _settings.GalaxyExploration.GetCoordinatesTypeSettings(settings.Type);
            _galaxyName.text = _localizer.Convert(coordinatesSettings.LocalizationKey);
            _galaxyRenderer.Render(this, settings);
            StartCoroutine(Animation());
            return this;
        }

        private IEnumerator Animation()
        { 
            // Lock closing and hide the OK button and dot before any tween starts.
            _allowClose = false;
            _okButtonGroup.alpha = 0f;
            _okButtonGroup.blocksRaycasts = false;
            _dot.SetActive(false);

            // With PartsDuration 0.5, the title's two steps run from 0 to 1.0, and the galaxy
            // fade, inserted at 0.5, runs to 1.5. Each Append starts at the current end, so the
            // crosshair runs 1.5 to 2.0, the texts 2.0 to 3.0 and the square 3.0 to 3.5.
            var sequence = DOTween.Sequence()
                .Insert(0f, GetTitleTween()) 
                .Insert(PartsDuration, GetGalaxyTween())
                .Append(GetCrossHairTween()) 
                .Append(GetTextTween()) 
                .Append(GetSquareTween());
                
            yield return sequence.Play().WaitForCompletion();

            // The button takes clicks while fading in, but Close stays blocked until the fade
            // ends, about 4 seconds after the start.
            _okButtonGroup.blocksRaycasts = true;
            yield return _okButtonGroup.DOFade(1f, PartsDuration).SetEase(Easing).Play().WaitForCompletion();
            _allowClose = true;
        }

        private Tween GetTitleTween()
        {
            // From() runs each tween from the given value to the value set in the scene, so the
            // title grows from zero scale and then slides from Y 0 to its laid-out position.
            return DOTween.Sequence()
                .Append(_titleText.DOScale(0f, PartsDuration).From().SetEase(Easing))
                .Append(_titleText.DOAnchorPosY(0f, PartsDuration).From().SetEase(Easing));
        }

        private Tween GetGalaxyTween()
        { 
            return _textureGroup.DOFade(0f, 1f).From().SetEase(Easing);
        }
        
        private Tween GetCrossHairTween()
        { 
            var scanAreaRect = _scanArea.rect;
            var scanAreaSize = scanAreaRect.size;

            var destinationRandomisedX = _random.Range(0f, scanAreaRect.width);
            var destinationRandomisedY = _random.Range(0f, scanAreaRect.height);
            var destinationVector = new Vector2(destinationRandomisedX, destinationRandomisedY);
            
            // Example: a 400 by 300 area with destination (100, 50) gives a farthest-corner vector
            // (300, 250) of length about 390.5, so the threshold is min(400, 390.5) times 0.7,
            // about 273.4.
            var farthestCornerDistance = new Vector2(
                Mathf.Max(destinationRandomisedX, scanAreaRect.width - destinationRandomisedX),
                Mathf.Max(destinationRandomisedY, scanAreaRect.height - destinationRandomisedY)).magnitude;
            var spawnDistanceThreshold = Mathf.Min(scanAreaSize.x, farthestCornerDistance) * 0.7f;
            
            Vector2 spawnVector;
            Vector2 distanceBetweenSpawnAndDestination;

            // Spawn points are redrawn until they lie at least the threshold away from the
            // destination. Since the threshold is at most 70% of the farthest-corner distance,
            // points near that corner always qualify, and a zero-size area gives a zero threshold
            // that passes at once.
            do
            {
                var spawnRandomisedX = _random.Range(0f, scanAreaRect.width);
                var spawnRandomisedY = _random.Range(0f, scanAreaRect.height);
                spawnVector = new Vector2(spawnRandomisedX, spawnRandomisedY);
                distanceBetweenSpawnAndDestination = destinationVector - spawnVector;
            } while (distanceBetweenSpawnAndDestination.magnitude < spawnDistanceThreshold);

            // Both points are offsets from the scan area's lower-left corner, so rect.min is added
            // before they are used as anchored positions.
            _point.anchoredPosition = scanAreaRect.min + spawnVector;

            return DOTween.Sequence()
                .Insert(0f, _point.DOAnchorPos(scanAreaRect.min + destinationVector, PartsDuration).SetEase(Easing))
                .Insert(0f, _crosshairGroup.DOFade(0f, PartsDuration).From().SetEase(Easing));
        }

        private Tween GetSquareTween()
        {
            return DOTween.Sequence()
                .Insert(0f, _squareTransform.DOScale(3f, PartsDuration).From().SetEase(Easing))
                .Insert(0f, _squareImage.DOFade(0f, PartsDuration).From().SetEase(Easing))
                .OnComplete(() =>
                {
                    // Unity's null check skips the dot if it was destroyed before the sequence
                    // completed.
                    if (_dot != null)
                    {
                        _dot.SetActive(true);
                    }
                });
        }

        private Tween GetTextTween()
        {
            Tween GetSingleTextTween(Text text)
            {
                return DOTween.Sequence()
                    .Insert(0f, text.GetComponent<Transform>().DOScale(2f, PartsDuration).From().SetEase(Easing))
                    .Insert(0f, text.DOFade(0f, PartsDuration).From().SetEase(Easing));
            }
            
            return DOTween.Sequence()
                .Append(GetSingleTextTween(_galaxyName))
                .Append(GetSingleTextTween(_leagueName));
        }

        public override void Close()
        { 
            // Ignores every close request, including escape handling in the base class, until
            // Animation has finished.
            if (_allowClose)
            {
                base.Close();
            }
        }
    }
}
