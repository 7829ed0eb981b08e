/*
 * Slides a message panel in from the right, optionally types the message out with a looping sound,
 * and on close slides the panel back out and destroys it. The typing sound's source is kept in a
 * field so that Show, Close and the typing-complete callback can each stop it. A click while the
 * slide or typing tween runs completes the tweens instead of closing. Close runs its body once per
 * instance and destroys the object when the slide-out ends.
 */
using System;
using Audio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
  public class MessagePopup : Popup, IPointerClickHandler
  {
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Text _messageText;
    [SerializeField]
    private AudioClip _textAudioClip;
    [SerializeField]
    private AudioClip _showAudioClip;
    [SerializeField]
    private AudioClip _hideAudioClip;
    [SerializeField]
    private RectTransform _content;

    [Inject]
    private readonly Localizer _localizer = null;

    private AudioSource _audioSource;
    private bool _isClosing;

    /// <summary>
    /// Both ids go through the localizer. Show hides the title when the converted title is null or
    /// empty, so that result decides whether a title appears.
    /// </summary>
    public void ShowLocalized(string messageId, string titleId = null, bool tweenMessage = true)
    {
      var title = _localizer.Convert(titleId);
      var message = _localizer.Convert(messageId);
      Show(message, title, tweenMessage);
    }

    public void Show(string message, string title = null, bool tweenMessage = true)
    {
      // Stops the loop from an earlier Show and kills its typing tween, so old text cannot keep
      // writing over the new message.
      if (_audioSource != null)
      {
        _audioSource.Stop();
      }
      DOTween.Kill(_messageText);
      // An x range of 1..2 puts the content one full parent width to the right. Tweening to 0..1
      // over 0.5 s slides it into place, for example anchorMin.x going 1 to 0.5 to 0.
      _content.anchorMin = new Vector2(1f, 0f);
      _content.anchorMax = new Vector2(2f, 1f);
      _content.DOAnchorMin(new Vector2(0f, 0f), 0.5f)
        .SetEase(Ease.InOutQuad)
        .Play();
      _content.DOAnchorMax(new Vector2(1f, 1f), 0.5f)
        .SetEase(Ease.InOutQuad)
        .Play();
      gameObject.SetActive(true);
      if (string.IsNullOrEmpty(title))
      {
        _titleText.gameObject.SetActive(false);
        _titleText.text = string.Empty;
      }
      else
      {
        _titleText.gameObject.SetActive(true);
        _titleText.text = title;
      }
      if (tweenMessage)
      {
        // Clearing the text first makes DOText type the message from nothing over one second at a
        // steady rate.
        _messageText.text = string.Empty;
        _messageText.DOText(message, 1f)
          .SetEase(Ease.Linear)
          .OnComplete(OnTextAnimationDone)
          .Play();
        // The returned source can be null. When it is not, looping keeps the sound going until
        // OnTextAnimationDone, Close or the next Show stops it.
        _audioSource = BehaviourSingleton<AudioManager>.Instance.Play(Channel.UI, _textAudioClip, 0f);
        if (_audioSource != null)
        {
          _audioSource.loop = true;
        }
      }
      else
      {
        _messageText.text = message;
      }
      BehaviourSingleton<AudioManager>.Instance.Play(Channel.UI, _showAudioClip, 0f);
    }

    public override void Close()
    {
      // _isClosing is never reset, so repeated clicks cannot replay the hide clip or restart the
      // slide-out.
      if (_isClosing)
      {
        return;
      }
      _isClosing = true;
      if (_audioSource != null)
      {
        _audioSource.Stop();
      }
      BehaviourSingleton<AudioManager>.Instance.Play(Channel.UI, _hideAudioClip, 0f);
      // Reverses the slide-in. Both tweens last 0.5 s, so destroying the object when the anchorMax
      // tween completes removes it once the panel is off-screen.
      _content.DOAnchorMin(new Vector2(1f, 0f), 0.5f)
        .SetEase(Ease.InOutQuad)
        .Play();
      _content.DOAnchorMax(new Vector2(2f, 1f), 0.5f)
        .SetEase(Ease.InOutQuad)
        .OnComplete(delegate()
      {
        UnityEngine.Object.Destroy(gameObject);
      })
        .Play();
    }

    private void OnTextAnimationDone()
    {
      if (_audioSource != null)
      {
        _audioSource.Stop();
      }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      // Completing the content tween during a slide-out reaches its completion callback at once,
      // which destroys the popup. Completing the typing tween shows the full text.
      if (DOTween.IsTweening(_content) || DOTween.IsTweening(_messageText))
      {
        DOTween.Complete(_content);
        DOTween.Complete(_messageText);
      }
      else
      {
        Close();
      }
    }
  }
}
