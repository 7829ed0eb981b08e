/*
 * Cheat button that, on click, calls the string callback from the settings with the value from the
 * TextFunc getter, and logs the cheat name together with that value.
 */
using System;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Cheats
{
    public class CheatInputButton : CheatElement
    {
        private void Awake()
        {
            GetComponentInChildren<EnhancedButton>(true).onClick.AddListener(OnClick);
        }

        private Action<string> _onClick;
        private Func<string> _valueGetter;

        private void OnClick()
        {
            Debug.LogWarning($"Cheat: '{Settings.Name}' with value '{_valueGetter?.Invoke()}'");
            // Without a TextFunc the callback receives null. The getter is invoked separately for
            // the log and for the call.
            _onClick?.Invoke(_valueGetter?.Invoke());
        }

        public override void ApplySettingsInternal()
        {
            _onClick = Settings.StringCallback;
            _valueGetter = Settings.TextFunc;
            var text = GetComponentInChildren<Text>();
            if (text != null)
            {
                text.text = Settings.Name;
            }
        }
    }
}
