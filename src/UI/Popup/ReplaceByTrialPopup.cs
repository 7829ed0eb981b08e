/*
 * Asks whether to replace the ship with a trial ship, showing its name and durability, and runs
 * the callback given to SetTrial when the player accepts.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class ReplaceByTrialPopup : Popup
    {
        [SerializeField] private Text m_text;

        [Inject] private readonly Localizer _localizer;

        private System.Action _overrideAcceptAction;

        public void SetTrial(string shipName, int trialDurability, System.Action onAccept)
        {
            _overrideAcceptAction = onAccept;
            m_text.text = _localizer.Convert("%REPLACE_TEXT_TRIAL%", shipName, trialDurability.ToString());
        }

        public void Accept()
        {
            // With no callback set, Accept does nothing and the popup stays open, while Cancel
            // always closes it.
            if (_overrideAcceptAction == null)
            {
                return;
            }

            _overrideAcceptAction();
            Close();
        }

        public void Cancel()
        {
            Close();
        }
    }
}
