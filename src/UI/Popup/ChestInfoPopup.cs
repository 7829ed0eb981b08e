/*
 * Extends the opened-chest popup with a localized description and the chest's duration in whole
 * days.
 */
using System;
using Data.SpecialOffer;
using UI.Labels;
using UnityEngine;
using Zenject;

namespace UI.Popup
{
    public class ChestInfoPopup : ChestOpenedPopup
    {
        [SerializeField] private HighLightedLabel _description;
        [SerializeField] private HighLightedLabel _daysInfoText;

        [Inject] private Utils.Localization.Localizer _localizer;

        public override void SetChestSettings(ChestSettings chestSettings)
        {
            base.SetChestSettings(chestSettings);
            // Duration is read as seconds, and TimeSpan.Days drops any remainder. For example,
            // 172800 gives 2, and so does 200000.
            var timeSpan = new TimeSpan(0, 0, chestSettings.Duration);
            _daysInfoText.SetText(_localizer.Convert("%CHEST_INFO_DAYS%", timeSpan.Days));
            _description.SetText(_localizer.Convert(chestSettings.DescriptionId));
        }
    }
}
