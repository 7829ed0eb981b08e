/*
 * Fills a popup with a module's icon, localized name, localized modifier lines and modification
 * text, and lets the player jump to the black market scene. The text fields are only written in
 * SetModule.
 */
using System.Text;
using JetBrains.Annotations;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class PremiumModulePopup : Popup
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _descriptionText;
        [SerializeField] private Text _modificationText;

        [Inject] private Localizer _localizer;

        public void SetModule(Module module)
        {
            _icon.sprite = module.Icon;
            _nameText.text = _localizer.Convert(module.ModuleName);

            _descriptionText.text = GetModuleDescription(module);

            _modificationText.text = module.Modification;
        }

        private string GetModuleDescription(Module module)
        {
            // Each modifier becomes "<localized id> <value>", and the lines are joined with
            // newlines, with none after the last one. For example, entries ("Armor", 5) and
            // ("Speed", 2) give "Armor 5", then a newline, then "Speed 2". An empty list gives an
            // empty string.
            var description = "";

            var modDescriptionList = module.ModDescription;
            for (var i = 0; i < modDescriptionList.Count; i++)
            {
                var modDescription = modDescriptionList[i];
                description += $"{_localizer.Convert(modDescription.DescriptionId)} {modDescription.Value}";
                if (i < modDescriptionList.Count - 1)
                {
                    description += System.Environment.NewLine;
                }
            }

            return description;
        }
        
        [UsedImplicitly]
        public void GoToBlackMarket()
        {
            // The tracking event is sent before the scene change is requested, and the popup
            // closes itself last.
            BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_BlackMarketOpenPopup);
            BehaviourSingleton<Doors>.Instance.CloseAndChangeScene(SceneName.BlackMarket, null);
            Close();
        }
    }
}
