/*
 * Asks the player to confirm selling every copy of one ship scheme. Setup stores the scheme data,
 * and Start reads it, so Setup has to be called before Start runs. Start fills in the name and the
 * total price and wires the buttons; Yes sells all schemes with that id and closes.
 */
using System;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class ConfirmSellSchemePopup : Popup
    {
        [SerializeField] private Button _yesButton;
        [SerializeField] private Button _noButton;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _costText;
        
        [Inject] private readonly BlueprintDatabase _blueprintDatabase;
        [Inject] private readonly SchemeService _schemeService;
        [Inject] private readonly Localizer _localizer;

        private SchemeData _data;

        public void Setup(SchemeData data)
        {
            _data = data;
        }
        
        private void Start()
        {
            _yesButton.onClick.AddListener(Confirm);
            _noButton.onClick.AddListener(Close);
            var blueprint = _blueprintDatabase.GetBlueprint(_data.Id);
            // The label's current text serves as the template, and the blueprint's localized full
            // name is inserted into it.
            _nameText.text = _localizer.Convert(_nameText.text, blueprint.GetLocalizedFullName());

            // This is the price for the whole stack of Count schemes, truncated to int.
            int cost = (int)_schemeService.GetSchemesCost(_data.Count);
            _costText.text = StringUtil.DotFormat(cost);
        }

        private void Confirm()
        {
            _schemeService.SellAllSchemes(_data.Id);
            Close();
        }
    }
}
