/*
 * Offers a trial ship for purchase. SetTrialSettings must run before the buy button is used. It
 * loads the trial settings, then shows the ship sprite, its localized name with the required
 * level, and the price bundle. Buying goes through ShipService.CheckBuy, which receives OnYes as
 * its callback. Closing through Close also runs the cancel callback.
 */
using System;
using Data;
using Server.Request;
using Services;
using UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;
using Popup = UI.Popup.Popup;

namespace UI.Popup
{
    public class BuyTrialShipPopup : Popup
    {
        [SerializeField] private Image _shipImage;
        [SerializeField] private Text _shipName;
        [SerializeField] private Button _buyButton;
        [SerializeField] private PricePanel _cost;

        [Inject] private readonly BlueprintDatabase _blueprintDatabase;
        [Inject] private readonly ShipTrialService _shipTrialService;
        [Inject] private readonly ShipService _shipService;
        [Inject] private readonly Localizer _localizer;
        
        private Data.ShipTrial.ShipTrialSettings _settings;
        private Action _cancelCallback;

        private void Start()
        {
            _buyButton.onClick.AddListener(OnBuyConfirmation);
        }

        public void SetTrialSettings(string trialId)
        {
            _settings = _shipTrialService.GetSettings(trialId);
            var shipId = _settings.ShipId;
            var blueprint = _blueprintDatabase.GetBlueprint(shipId);
            _shipName.text = _localizer.Convert("%SP_SHIP_REWARD%", blueprint.GetLocalizedFullName(), blueprint.requiredLevel);
            _cost.SetBundle(trialId, 0);
            ShipSpriteCache.LoadToImage(shipId, _shipImage);
        }

        public void SetCancelCallback(Action cancelCallback)
        {
            _cancelCallback = cancelCallback;
        }
        
        private void OnBuyConfirmation()
        {
            // When CheckBuy returns false, the popup closes through base.Close, which does not run
            // the cancel callback.
            if (!_shipService.CheckBuy(OnYes, _settings.Id))
            {
                base.Close();
            }
        }
        
        private void OnYes()
        {
            if (_settings != null)
            {
                _shipTrialService.BuyShip(_settings.Id);
                // Unity's overloaded equality makes a destroyed component compare equal to null.
                // So if the popup was destroyed during BuyShip, this skips touching the button and
                // closing.
                if (this != null)
                {
                    _buyButton.interactable = false;
                    // base.Close is used here too, so a completed purchase does not run the cancel
                    // callback.
                    base.Close();
                }
            }
        }

        public override void Close()
        {
            _cancelCallback?.Invoke();
            base.Close();
        }
    }
}
