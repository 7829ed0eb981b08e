/*
 * Shows one free offer: level requirements, a lock or unlock graphic, and sections for the ship,
 * the modules and the chest, each turned on only when the offer contains that reward. The take
 * button starts disabled in Awake and becomes usable only when SetFreeOfferSettings finds the
 * offer available. Taking an offer with a ship first checks the player's current ship slot through
 * ShipService, which may show a replace, non-replaceable or locked-slot popup instead. A real take
 * shows the loading popup, calls the free offer service, and on completion hides the loader and
 * re-enables the button.
 */
using System;
using Data;
using Data.FreeOffers;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class FreeOfferPopup : YesNoPopup
    {
        [SerializeField] private Button _takeButton;
        [SerializeField] private Text _maxLevelRequirement;
        [SerializeField] private Image _shipImage;
        [SerializeField] private Text _shipReward;
        [SerializeField] private ChestPanel _chestPanel;
        [SerializeField] private ModulePanel _modulePanelPrefab;
        [SerializeField] private Transform _modulesRoot;
        [SerializeField] private Text _levelRequirement;
        [SerializeField] private GameObject _lockedGraphic;
        [SerializeField] private GameObject _unlockedGraphic;
        [SerializeField] private GameObject _shipGraphicRoot;
        [SerializeField] private GameObject _chestGraphicRoot;
        [SerializeField] private GameObject _moduleGraphicRoot;

        [Inject] private readonly BlueprintDatabase _blueprintDatabase;
        [Inject] private readonly FreeOffers.FreeOffersService _freeOfferService;
        [Inject] private readonly ModuleDatabase _moduleDatabase;
        [Inject] private readonly IInstantiator _instantiator;
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly ShipService _shipService;
        [Inject] private readonly Localizer _localizer;
        

        private FreeOfferSettings _freeOfferSettings;

        public void SetFreeOfferSettings(FreeOfferSettings freeOfferSettings)
        {
            _freeOfferSettings = freeOfferSettings;

            // Availability drives both the button and the graphics, so a locked offer shows the
            // locked graphic and cannot be taken.
            var isAvailable = _freeOfferService.IsFreeOfferAvailable(freeOfferSettings);
            _levelRequirement.text = $"{_localizer.Convert("%REQUIRE_LEVEL%")} {_freeOfferSettings.PlayerMinLevel}";
            _maxLevelRequirement.text = _localizer.Convert("%AVAILABLE_TILL_LEVEL%", _freeOfferSettings.PlayerMaxLevel);
            _takeButton.interactable = isAvailable;
            _lockedGraphic.SetActive(!isAvailable);
            _unlockedGraphic.SetActive(isAvailable);
            _shipGraphicRoot.SetActive(_freeOfferSettings.ShipExists);

            if (_freeOfferSettings.ShipExists)
            {
                var blueprint = _blueprintDatabase.GetBlueprint(_freeOfferSettings.ShipId);
                _shipReward.text =
                    _localizer.Convert("%SP_SHIP_REWARD%", blueprint.GetLocalizedFullName(), blueprint.requiredLevel);
                // The ship sprite is loaded into the image by ship id through ShipSpriteCache.
                ShipSpriteCache.LoadToImage(_freeOfferSettings.ShipId, _shipImage);
            }

            _moduleGraphicRoot.SetActive(_freeOfferSettings.ModulesExists);

            if (_freeOfferSettings.ModulesExists)
                foreach (var moduleId in _freeOfferSettings.ModuleIds)
                {
                    var module = _moduleDatabase.GetModulePrefab(moduleId);
                    var panel = _instantiator.Instantiate(_modulePanelPrefab);
                    panel.SetModule(module);
                    // Passing false keeps the panel's local layout values instead of its world
                    // position when it is attached under the modules root.
                    panel.transform.SetParent(_modulesRoot, false);
                }

            _chestGraphicRoot.SetActive(_freeOfferSettings.ChestExists);

            if (_freeOfferSettings.ChestExists)
            {
                _chestPanel.SetChest(_freeOfferSettings.Chest);
            }
        }

        protected override void OnYesButtonClick()
        {
            // The button is disabled at once so a second click cannot start another take while
            // this one is pending.
            _takeButton.interactable = false;

            if (_freeOfferSettings.ShipExists)
            {
                var checkSlotResult = _shipService.CheckCurrentSlot();

                switch (checkSlotResult)
                {
                    // For a replaceable slot, taking the offer waits for the replace popup, which
                    // gets TakeOffer as its continuation.
                    case CheckSlotResult.Replaceable:
                        _shipService.ShowReplacePopup(TakeOffer);
                        return;
                    // NonReplaceable and Obtainable both show the non-replaceable popup and stop
                    // here without taking the offer.
                    case CheckSlotResult.NonReplaceable:
                    case CheckSlotResult.Obtainable:
                        _shipService.ShowNonReplaceablePopup();
                        return;
                    case CheckSlotResult.Locked:
                        _shipService.ShowLockedSlotPopup();
                        return;
                }
            }

            // Reached when there is no ship reward, or when the slot check returns a result not
            // handled by the switch.
            TakeOffer();
        }

        private void TakeOffer()
        {
            _popupManager.ShowLoadPopup();
            _freeOfferService.TakeAvailableFreeOffer(_freeOfferSettings.Id, OnComplete);
        }
        
        private void OnComplete()
        {
            // The button can be destroyed by the time the service answers; Unity's null check on
            // destroyed objects skips it then, while the loader is still hidden.
            if (_takeButton != null)
                _takeButton.interactable = true;

            _popupManager.HideLoadPopup();
        }

        private void Awake()
        {
            _takeButton.interactable = false;
        }
    }
}
