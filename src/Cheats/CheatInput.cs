/*
 * Cheat text field. ApplySettings fills it with the input text from the settings, and GetValue
 * reads it back.
 */
using UnityEngine.UI;

namespace Cheats
{
    public class CheatInput : CheatElement
    {
        public string GetValue()
        {
            return GetComponentInChildren<InputField>(true).text;
        }
        
        public override void ApplySettingsInternal()
        {
            GetComponentInChildren<InputField>(true).text = Settings.InputText;
        }
    }
}
