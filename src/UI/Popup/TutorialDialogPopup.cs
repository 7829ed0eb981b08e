/*
 * Full-screen tutorial dialog with a sliding portrait and a message, closed by code or by a click.
 * Show plays a sound, brings in the content, slides the portrait in from the left offset and
 * passes the phrase on to SetNewPhrase. Clicks come from Update polling the injected input or from
 * pointer events, and both go through OnClickInternal, which raises Clicked and can close the
 * popup. Close(bool) runs once per show, and the hide animation's completion calls the base Close.
 * WaitForClicking lets a coroutine block until Clicked is raised.
 */
using System;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public partial class TutorialDialogPopup : Popup, IPointerClickHandler
    {
        /// <summary>
        /// Horizontal offset the portrait slides in from on Show and back to on Close.
        /// </summary>
        private const float PortraitAnimationOffset = -2000f;
        
        [SerializeField]
        private Text _messageText;
        [SerializeField]
        private Image _portraitImage;
        [SerializeField]
        private LayoutGroup _layoutGroup;
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private Image _background;
        [SerializeField]
        private GameObject _tapToContinueObject;
        [SerializeField]
        private CanvasGroup _tapToContinue;
        [SerializeField]
        private RectTransform _portraitTransform;

        [Inject]
        private readonly Audio.AudioManager _audioManager;
        [Inject]
        private readonly ImageFactory _imageFactory;
        [Inject]
        private readonly Localizer _localizer;
        [Inject]
        private readonly IO.IInput _input;

        /// <summary>
        /// Starts with an empty handler, so the delegate is not null.
        /// </summary>
        [NotNull]
        public event Action Clicked = () => { };

        private AudioSource _audioSource;
        /// <summary>
        /// Set by Close(bool) and cleared by Show, so a popup can be closed again after it is shown
        /// again.
        /// </summary>
        private bool _isClosing;
        private bool _isClicked;
        private bool _closeByAnyClick;

        /// <summary>
        /// Escape does not close this popup.
        /// </summary>
        public override bool CloseOnEscapePressed => false;

        private void Update()
        {
            // Checked every frame, so any touch or a left mouse release counts as a click, even
            // outside this popup's graphics.
            if (_input.touchCount > 0 || _input.GetMouseButtonUp(0))
            {
                OnClickInternal();
            }
        }

        private void OnDestroy()
        {
            _audioSource.SafeStop();
            // Kills tweens that target these components so none keep running after the popup is
            // destroyed.
            DOTween.Kill(_content);
            DOTween.Kill(_portraitTransform);
            DOTween.Kill(_messageText);
            DOTween.Kill(_background);
            DOTween.Kill(_tapToContinue);
        }

        [NotNull]
        public TutorialDialogPopup Show([NotNull] Campaign.Settings.PhraseSettings settings, bool instant = false, bool tweenMessage = true,
            params object[] phraseArgs)
        {
            _isClosing = false;
            _audioManager.PlayPopupShow();

            _content.FullScreenShow(instant);
            _portraitTransform.MoveHorizontal(PortraitAnimationOffset, 0f, instant);

            SetNewPhrase(settings, tweenMessage, phraseArgs);

            return this;
        }

        public override void Close()
        {
            Close(false);
        }

        public void Close(bool instant)
        {
            // Stops repeated Close calls from replaying the hide sound and animation.
            if (_isClosing) return;
            _isClosing = true;

            _audioSource.SafeStop();
            _audioManager.PlayPopupHide();

            // base.Close runs when the content hide finishes.
            _content.FullScreenHide(instant, Ease.InOutSine, base.Close);
            _portraitTransform.MoveHorizontal(0, PortraitAnimationOffset, instant);
        }

        private void Configure([NotNull] Campaign.Settings.PhraseSettings settings)
        {
            // Kills running fades on the background and tap label so the new values are not
            // overwritten by an old tween.
            DOTween.Kill(_background);
            DOTween.Kill(_tapToContinue);

            _background.FastFade(settings.BackgroundAlpha);
            if (settings.TapToContinueLabel)
            {
                _tapToContinueObject.SetActive(true);
                _tapToContinue.FastShow();
            }
            else
            {
                _tapToContinueObject.SetActive(false);
                _tapToContinue.alpha = 0f;
            }

            _background.raycastTarget = settings.RaycastBackground;
            _layoutGroup.childAlignment = settings.Anchors;
            
            // "TutorialHead" is used when the phrase has no portrait id.
            var portraitId = settings.PortraitId.IsNullOrEmpty() ? "TutorialHead" : settings.PortraitId;
            _portraitImage.sprite = _imageFactory.GetSprite(portraitId);
            // When set, the first click also closes the popup.
            _closeByAnyClick = settings.CloseByClick;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClickInternal();
        }

        private void OnClickInternal()
        {
            // After _isClicked is set, later clicks return early and Clicked is not raised again.
            if (_isClicked) return;
            _isClicked = true;

            Clicked?.Invoke();

            if (_closeByAnyClick) Close();
        }

        /// <summary>
        /// Does nothing when onClick is null; otherwise it wraps onClick in a local handler and
        /// adds that handler to Clicked.
        /// </summary>
        private void RaiseOnceOnClick(Action onClick = null)
        {
            if (onClick == null) return;
            Clicked += OnClick;

            void OnClick()
            {
                Closed -= OnClick;
                onClick();
            }
        }

        /// <summary>
        /// Coroutine that finishes on the frame after Clicked is raised, checked once per frame by
        /// WaitUntil.
        /// </summary>
        public IEnumerator WaitForClicking()
        {
            var clicked = false;
            RaiseOnceOnClick(() =>
            {
                clicked = true;
            });
            yield return new WaitUntil(() =>
            {
                return clicked;
            });
        }
    }
}
