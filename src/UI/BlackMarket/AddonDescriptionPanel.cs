/*
 * Fills one addon line of a black market item: the description id goes through the localizer and
 * the value string is shown as given; a null description must not be passed.
 */
using ShipBuilding.Modules;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.BlackMarket
{
    public class AddonDescriptionPanel : MonoBehaviour
    {
        [SerializeField] private Text _description;
        [SerializeField] private Text _value;

        [Inject] private Localizer _localizer;

        public void SetAddonDescription([NotNull] Module.ModuleAddonDescription addonDescription)
        {
            _description.text = _localizer.Convert(addonDescription.DescriptionId);
            _value.text = addonDescription.Value;
        }
    }
}
