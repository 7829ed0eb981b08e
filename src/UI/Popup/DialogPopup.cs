/*
 * Tutorial-style dialog. Show applies the phrase settings (background, layout, portrait), slides
 * the content in from the right unless instant, plays the show sound and a looping typing sound,
 * and types the localized text over one second. A click fires the Clicked event at most once per
 * Show; if the phrase leaves the background non-raycast, any touch or mouse release also closes
 * the popup. Close stops the sound, plays the hide sound and slides the content out before
 * destroying the object, and a flag turns repeated Close calls into no-ops.
 */
using System;
using Audio;
using Campaign.Settings;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class DialogPopup : Popup, IPointerClickHandler
    {
        /// <summary>
        /// Starts with an empty handler, so the event always has at least one subscriber.
        /// </summary>
        public event Action<DialogPopup> Clicked = (popup) => { };
        
        [SerializeField] private Text _textField;
		[SerializeField] private Image _portraitImage;
		[SerializeField] private AudioClip _textAudioClip;
		[SerializeField] private AudioClip _showAudioClip;
		[SerializeField] private AudioClip _hideAudioClip;
		[SerializeField] private LayoutGroup _layoutGroup;
		[SerializeField] private Color _tapToContinueLabelColor = Color.red;
		[SerializeField] private RectTransform _content;
		[SerializeField] private Image _background;

		[Inject] private ImageFactory _imageFactory;
		[Inject] private Localizer _localizer;
		[Inject] private IO.IInput _input;

		private AudioSource _audioSource;
		private bool _isClosing;
		private bool _isClicked;
		/// <summary>
		/// Cached in Awake so Configure can restore it after a phrase has set the alpha to 0.
		/// </summary>
		private float _originalBackgroundAlpha;
		/// <summary>
		/// Configure sets this from the phrase: it is true when the background is not a raycast
		/// target, since the background then does not receive the pointer clicks.
		/// </summary>
		private bool _closeByAnyClick;

		private void Awake()
		{
			_originalBackgroundAlpha = _background.color.a;
		}

		private void Update()
		{
			if (!_closeByAnyClick)
			{
				return;
			}

			// Checked every frame; the first frame with a touch or a left-button release both
			// fires Clicked and closes the popup.
			if (_input.touchCount > 0 || _input.GetMouseButtonUp(0))
			{
				OnClickInternal();
				Close();
			}
		}
		
		public void Show(PhraseSettings phraseSettings, bool instant = false)
        {
            Configure(phraseSettings);

			// Stops a typing loop left over from the previous phrase before the new one starts.
			if (_audioSource != null && _audioSource.isPlaying)
			{
				_audioSource.Stop();
			}

            // Kills any running typewriter tween so it can't overwrite the new text.
            _textField.DOKill();

            // Both flags are reset so this Show can be clicked and closed again.
            _isClicked = false;
			_isClosing = false;

            if(instant)
            {
                _content.anchorMin = new Vector2(0.0f, 0.0f);
                _content.anchorMax = new Vector2(1.0f, 1.0f);
            }
            else
            {
                // Anchors from 1 to 2 place the content one full width to the right, offscreen;
                // tweening them to 0..1 slides it in over 0.5 s.
                _content.anchorMin = new Vector2(1.0f, 0.0f);
                _content.anchorMax = new Vector2(2.0f, 1.0f);

                _content.DOAnchorMin(new Vector2(0.0f, 0.0f), 0.5f).SetEase(Ease.InOutQuad).Play();
                _content.DOAnchorMax(new Vector2(1.0f, 1.0f), 0.5f).SetEase(Ease.InOutQuad).Play();
            }
            
            this.gameObject.SetActive(true);
            _textField.text = string.Empty;
            
            BehaviourSingleton<AudioManager>.Instance.Play(Channel.UI, _showAudioClip);
			// Looping keeps the typing sound going for the whole text tween; OnTextAnimationDone
			// stops it.
			_audioSource = BehaviourSingleton<AudioManager>.Instance.Play(Channel.UI, _textAudioClip);
			if (_audioSource != null)
			{
				_audioSource.loop = true;
			}

			string text = GetPhraseText(phraseSettings);
			// Types the full text over 1 s whatever its length.
			_textField.DOText(text, 1.0f).SetEase(Ease.Linear).OnComplete(OnTextAnimationDone).Play();
		}

		public override void Close()
		{
			Close(false);
		}

		/// <summary>
		/// With instant true the object is destroyed at once; otherwise the content slides back to
		/// anchors 1..2 and is destroyed when that tween completes.
		/// </summary>
		public void Close(bool instant)
		{
			if(_isClosing)
			{
				return;
			}

			// Set before anything else, so a second call during the slide-out returns early.
			_isClosing = true;

			if (_audioSource != null && _audioSource.isPlaying)
			{
				_audioSource.Stop();
			}
			BehaviourSingleton<AudioManager>.Instance.Play(Channel.UI, _hideAudioClip);

			if(instant)
			{
				Destroy(this.gameObject);
			}
			else
			{
				_content.DOAnchorMin(new Vector2(1.0f, 0.0f), 0.5f).SetEase(Ease.InOutQuad).Play();
				_content.DOAnchorMax(new Vector2(2.0f, 1.0f), 0.5f).SetEase(Ease.InOutQuad)
					        .OnComplete(() => { Destroy(this.gameObject); })
					        .Play();
			}
		}

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClickInternal();
        }

        private void Configure(PhraseSettings phraseSettings)
        {
            // Background & raycasting
            _background.SetAlpha(phraseSettings.ShowBackground ? _originalBackgroundAlpha : 0.0f);
            _background.raycastTarget = phraseSettings.RaycastBackground;

            // Layout anchors
            _layoutGroup.childAlignment = phraseSettings.Anchors;

            // Portrait image
            string portraitId = string.IsNullOrEmpty(phraseSettings.PortraitId) ? "TutorialHead" : phraseSettings.PortraitImageId;
			_portraitImage.sprite = _imageFactory.GetSprite(portraitId, "TutorialHead");

            _closeByAnyClick = !phraseSettings.RaycastBackground;
        }

        private string GetPhraseText(PhraseSettings phraseSettings)
        {
            string text = Localizer.Instance.Convert(phraseSettings.TextId);

            if(phraseSettings.TapToContinueLabel)
            {
                string tapToContinueColored = StringUtil.GetColoredString(_localizer.Convert("%TAP_TO_CONTINUE%"), _tapToContinueLabelColor);
                // Three newlines separate the colored tap-to-continue label from the phrase text.
                text += "\n\n\n" + tapToContinueColored;
            }
            return text;
        }

        private void OnDestroy()
        {
			if (_audioSource != null && _audioSource.isPlaying)
			{
				_audioSource.Stop();
			}
            // Kills the tweens on destroy so none of them touch the destroyed content or text.
            _content.DOKill();
            _textField.DOKill();
        }

        private void OnTextAnimationDone()
        {
            if (_audioSource != null)
            {
                _audioSource.Stop();
            }
        }

        private void OnClickInternal()
        {
            // This guard means the touch, mouse and pointer paths together fire Clicked at most
            // once per Show.
            if (_isClicked)
            {
                return;
            }

            _isClicked = true;
            
            Clicked?.Invoke(this);
        }
    }
}
