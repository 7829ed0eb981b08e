/*
 * A one-button popup whose title, message and button label properties write straight into their
 * Text components. OnButton runs the optional callback and then closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace UI.Popup
{
    public class GenericPopup : Popup
    {
        [SerializeField]
        Text m_titleText;
        public string title
        {
            get { return m_titleText.text; }
            set { m_titleText.text = value; }
        }

        [SerializeField]
        Text m_messageText;
        /// <summary>
        /// Message and button label can be set but not read back; only the title has a getter.
        /// </summary>
        public string message
        {
            set { m_messageText.text = value; }
        }

        [SerializeField]
        Text m_buttonText;
        public string buttonText
        {
            set { m_buttonText.text = value; }
        }

        public Action callback
        {
            get; set;
        }

        public void OnButton()
        {
            if (callback != null)
                callback();

            Close();
        }
    }
}
