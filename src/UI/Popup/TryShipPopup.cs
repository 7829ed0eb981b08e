/*
 * Offers a ship trial or a purchase of the trial ship, set up by SetTrialSettings from a trial id.
 * Below the trial's minimum level, the locked part is shown, Try is disabled and the buy part is
 * hidden. Either button first checks the current shipyard slot. The action runs at once or after a
 * replace confirmation, but only if the same slot is still selected. The popup closes after the
 * check either way. A successful try or buy sets a used flag that blocks further clicks.
 */
using UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class TryShipPopup : Popup
    {
        [SerializeField] Image _shipImage;
        [SerializeField] Text _shipName;
        [SerializeField] Text _message;
        [SerializeField] Button _tryButton;
        [SerializeField] Button _buyButton;
        [SerializeField] GameObject _lockedPart;
        [SerializeField] GameObject _unlockedPart;
        [SerializeField] Text _requiredLevel;
        [SerializeField] PricePanel _cost;
        [SerializeField] GameObject _buyPart;

        [Inject] readonly Data.BlueprintDatabase _blueprintDatabase;
        [Inject] readonly Services.ShipTrialService _shipTrialService;
        [Inject] readonly ShipService _shipService;
        [Inject] readonly Data.PlayerData _playerData;
        [Inject] readonly Localizer _localizer;
        [Inject] readonly Biller _biller;

        Data.ShipTrial.ShipTrialSettings _settings;
        /// <summary>
        /// Set after a successful try or buy, so later clicks on either button are ignored.
        /// </summary>
        bool _used;

        void Start()
        {
            // The flag selects the durability passed to the replace popup: the trial's durability
            // for Try, 0 for Buy.
            _tryButton.onClick.AddListener(() => OnReplaceCheck(OnTry, true));
            _buyButton.onClick.AddListener(() => OnReplaceCheck(OnBuy, false));
        }

        /// <summary>
        /// Must be called before any button click, because both actions and OnReplaceCheck read
        /// _settings.
        /// </summary>
        public void SetTrialSettings(string trialId)
        {
            _settings = _shipTrialService.GetSettings(trialId);

            var shipId = _settings.ShipId;
            var blueprint = _blueprintDatabase.GetBlueprint(shipId);

            _shipName.text = _localizer.Convert("%SP_SHIP_REWARD%", blueprint.GetLocalizedFullName(" "), blueprint.requiredLevel);

            _message.text = _localizer.Convert("%TRY_SHIP_POPUP_MESSAGE%", _settings.Durability);
            ShipSpriteCache.LoadToImage(shipId, _shipImage);

            _requiredLevel.text = $"{_localizer.Convert("%REQUIRE_LEVEL%")} {_settings.MinLevel}";

            // At player level 10 with MinLevel 12, unlocked is false. The locked part shows, Try
            // is disabled, the buy part is hidden and the price is never set.
            var unlocked = _playerData.PlayerLevel >= _settings.MinLevel;
            _lockedPart.SetActive(!unlocked);
            _unlockedPart.SetActive(unlocked);

            _tryButton.interactable = unlocked;

            _buyPart.SetActive(unlocked);
            if (unlocked)
            {
                _cost.SetBundle(_settings.Id);
            }
        }

        void OnReplaceCheck(System.Action onConfirm, bool tryShip)
        {
            if (_used)
            {
                return;
            }

            var slot = ShipyardUI.Instance.CurrentSlotIndex;

            // Replaceable asks for confirmation first. NonReplaceable and Obtainable share one
            // popup, Locked has its own, and any other result runs the action at once.
            var checkResult = _shipService.CheckSlot(slot);
            switch (checkResult)
            {
                case CheckSlotResult.Replaceable:
                    var trialDurability = tryShip ? _settings.Durability : 0;

                    // Confirmation arrives later, so the slot index captured now is compared again
                    // at that time.
                    _shipService.ShowReplacePopup(() => RecheckSlot(slot, onConfirm), trialDurability);
                    break;
                case CheckSlotResult.NonReplaceable:
                case CheckSlotResult.Obtainable:
                    _shipService.ShowNonReplaceablePopup();
                    break;
                case CheckSlotResult.Locked:
                    _shipService.ShowLockedSlotPopup();
                    break;
                default:
                    onConfirm();
                    break;
            }

            // Closes in every case, including right after opening another popup. Callbacks may
            // therefore run after this popup has been destroyed.
            Close();
        }

        void RecheckSlot(int initialSlot, System.Action onSuccess)
        {
            // The action is dropped if the player switched shipyard slots while the replace popup
            // was open.
            if (initialSlot == ShipyardUI.Instance.CurrentSlotIndex)
            {
                onSuccess?.Invoke();
            }
        }

        void OnTry()
        {
            if (_settings != null)
            {
                _shipTrialService.TryShip(_settings.Id);

                // Unity's null check: the popup may already be destroyed when a delayed
                // confirmation calls this, so its UI is only touched if it still exists.
                if (this != null)
                {
                    _used = true;
                    _tryButton.interactable = false;
                    _buyButton.interactable = false;
                    Close();
                }
            }
        }

        void OnBuy()
        {
            if (_settings != null)
            {
                // Same flow as OnTry, except the ship is bought through the trial service.
                _shipTrialService.BuyShip(_settings.Id);

                if (this != null)
                {
                    _used = true;
                    _tryButton.interactable = false;
                    _buyButton.interactable = false;
                    Close();
                }
            }
        }
    }
}
