/*
 * A Unity component that treats its Text's initial content as a string id. When enabled it
 * replaces that content with Localizer's translation, optionally upper-cased. It repeats this on
 * every LocalizeTextsEvent while enabled.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

namespace Utils.Localization
{
    public class TextLocalizer : MonoBehaviour
    {
        [SerializeField]
        private bool _upperCase;

        private string _stringId;
        private Text _textComponent;

        /// <summary>
        /// Awake runs before the first OnEnable, so the id is captured before the first translation
        /// overwrites the text; an empty initial text leaves no id, and the text is then never
        /// changed.
        /// </summary>
        private void Awake()
        {
            _textComponent = GetComponent<Text>();
            if (string.IsNullOrEmpty(_stringId))
            {
                _stringId = _textComponent.text;
            }
        }

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(_stringId))
            {
                RefreshText();
            }
            EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocalizeText);
        }

        private void OnDisable()
        {
            // Pairs with the Attach in OnEnable, so disabled objects stop receiving refreshes.
            EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocalizeText);
        }

        private void OnLocalizeText(Localizer.LocalizeTextsEvent e)
        {
            if (!string.IsNullOrEmpty(_stringId))
            {
                RefreshText();
            }
        }

        private void RefreshText()
        {
            var localization = Localizer.Instance.Convert(_stringId);
            // Upper-casing applies to the translation, not to the id.
            _textComponent.text = _upperCase ? localization.ToUpper() : localization;
        }
    }
}
