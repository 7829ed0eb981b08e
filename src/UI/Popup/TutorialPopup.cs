/*
 * Older tutorial popup that reveals a localized message split into parts. SetText picks one part,
 * AnimateText types it out with looping audio, and Close either asks the first-time flow to show
 * the next part or plays the hide animation and destroys the object.
 */
using Audio;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI.Popup
{
    public class TutorialPopup : Popup
    {
        [SerializeField]
        private Text m_text;
        /// <summary>
        /// Overwritten by SetText with the selected part.
        /// </summary>
        [SerializeField]
        private string m_textString;
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private AudioClip m_textAudioClip;
        [SerializeField]
        private AudioClip m_showAudioClip;
        [SerializeField]
        private AudioClip m_hideAudioClip;

        private string _textId;
        private AudioSource _audioSource;
        /// <summary>
        /// True when the text has more parts after the current one.
        /// </summary>
        private bool _showNextPartAfter;
        private int _partIndex;

        public bool DontAnimate { get; set; }

        private void Start()
        {
            Show();
        }

        public override void Close()
        {
            if (_showNextPartAfter)
            {
                // More parts remain: the next part index is reported and requested, then the popup
                // closes through the base Close.
                TrackerManager.Instance.SendTutorialDialogEnter(_textId, _partIndex + 1);
                FirstTimeFlow.Instance.ShowDialog(_textId, _partIndex + 1);
                base.Close();
            }
            else
            {
                AudioManager.Instance.Play(Channel.UI, m_hideAudioClip, 0f);

                if (_audioSource != null && _audioSource.isPlaying)
                {
                    _audioSource.Stop();
                }

                m_animator.Play("Hide");
                // The 0.45 s delay lets the "Hide" animation play before the object is removed.
                Destroy(gameObject, 0.45f);
            }
        }

        private void OnDestroy()
        {
            if (_audioSource != null && _audioSource.isPlaying)
            {
                _audioSource.Stop();
            }
        }

        public void SetText(string textId, int partIndex = 0, int substringIndex = 0)
        {
            _textId = textId;

            _partIndex = partIndex;

            // "%PLAYER%" is replaced with the player's nickname, and "[BR]" splits the text into
            // parts.
            m_textString = Localizer.Instance.Convert(_textId);

            if (m_textString.Contains("%PLAYER%"))
            {
                m_textString = m_textString.Replace("%PLAYER%", Data.PlayerData.Instance.Nickname);
            }

            // Empty parts are dropped; for example, "A[BR]B[BR]C" gives three parts, so partIndex
            // 0 shows "A" and sets _showNextPartAfter.
            var parts = m_textString.Split(new string[] { "[BR]" }, StringSplitOptions.RemoveEmptyEntries);

            m_textString = parts[partIndex].Substring(substringIndex);

            _showNextPartAfter = _partIndex + 1 < parts.Length;
        }

        public void AnimateText()
        {
            // The audio loops until the one-second typing tween completes and OnTextAnimationDone
            // stops it.
            _audioSource = AudioManager.Instance.Play(Channel.UI, m_textAudioClip, 0f);

            if (_audioSource != null)
            {
                _audioSource.loop = true;
            }

            m_text.DOText(m_textString, 1f).SetEase(Ease.Linear).OnComplete(OnTextAnimationDone).Play();
        }

        private void OnTextAnimationDone()
        {
            if (_audioSource != null)
            {
                _audioSource.Stop();
            }
        }

        private void Show()
        {
            // The text starts empty so AnimateText can type it in.
            m_text.text = "";

            if (!DontAnimate)
            {
                AudioManager.Instance.Play(Channel.UI, m_showAudioClip, 0f);
                m_animator.Play("Show");
            }
        }
    }
}
