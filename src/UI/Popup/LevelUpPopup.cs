/*
 * Timeout popup that shows the new player level as plain number text.
 */
using Data;
using Events;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class LevelUpPopup : TimeoutPopup
    {
        [SerializeField] private Text _levelText;
        public void SetLevel(long level)
        {
            _levelText.text = level.ToString();
        }
    }
}
