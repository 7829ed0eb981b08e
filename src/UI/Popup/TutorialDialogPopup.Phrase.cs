using DG.Tweening;
using Extensions;
using JetBrains.Annotations;

namespace UI.Popup
{
    public partial class TutorialDialogPopup
    {
        /// <summary>
        /// Configures the dialog for the phrase and shows its localized text: typed out over one
        /// second with the looping typing sound, or at once without tween. Each phrase waits for a
        /// click of its own.
        /// </summary>
        [NotNull]
        public TutorialDialogPopup SetNewPhrase([NotNull] Campaign.Settings.PhraseSettings settings, bool tween = true,
            params object[] phraseArgs)
        {
            Configure(settings);
            _isClicked = false;

            DOTween.Kill(_messageText);
            _audioSource.SafeStop();

            var text = _localizer.Convert(settings.TextId, phraseArgs);
            if (!tween)
            {
                _messageText.text = text;
                return this;
            }

            _messageText.text = string.Empty;
            _audioSource = _audioManager.PlayText(true);
            _messageText.DOText(text, 1f).SetEase(Ease.Linear).OnComplete(() => _audioSource.SafeStop()).Play();
            return this;
        }
    }
}
