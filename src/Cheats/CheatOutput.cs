/*
 * Cheat read-out that rewrites its child Text every frame from the text getter in the settings. It
 * shows "N/A" when no getter is set or the getter returns null.
 */
using System;
using UnityEngine.UI;

namespace Cheats
{
    public class CheatOutput : CheatElement
    {
        private Func<string> _func;
        private Text _text;

        private void Awake()
        {
            _text = GetComponentInChildren<Text>(true);
        }

        private void Update()
        {
            _text.text = _func?.Invoke() ?? "N/A";
        }

        public override void ApplySettingsInternal()
        {
            _func = Settings.TextFunc;
        }
    }
}
