/*
 * Shows a message and closes itself after a given number of seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class TimeoutMessagePopup : Popup
    {
        [SerializeField] Text _text;

        /// <summary>
        /// Returns the popup itself, so creation and setup can be chained.
        /// </summary>
        public TimeoutMessagePopup Setup(string message, float time)
        {
            _text.text = message;
            StartCoroutine(Countdown(time));

            return this;
        }

        IEnumerator Countdown(float time)
        {
            // Scaled time, so a paused timeScale delays the close.
            yield return new WaitForSeconds(time);

            // Unity's null check skips Close if the popup was destroyed meanwhile.
            if (this != null)
            {
                Close();
            }
        }
    }
}
