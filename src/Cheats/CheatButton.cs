/*
 * Cheat panel button that shows the settings name as its label. On click it logs the cheat name as
 * a warning and runs the settings callback.
 */
using System;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Cheats
{
    public class CheatButton : CheatElement
    {
        private void Awake()
        {
            GetComponentInChildren<EnhancedButton>(true).onClick.AddListener(OnClick);
        }

        private Action _onClick;

        private void OnClick()
        {
            Debug.LogWarning($"Cheat: '{Settings.Name}'");
            // With a null callback the click only logs.
            _onClick?.Invoke();
        }

        public override void ApplySettingsInternal()
        {
            _onClick = Settings.Callback;
            var text = GetComponentInChildren<Text>();
            if (text != null)
            {
                text.text = Settings.Name;
            }
        }
    }
}
