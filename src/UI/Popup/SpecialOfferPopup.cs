/*
 * Shows one special offer: description, current and crossed-out price, sale percentage, countdown,
 * fake remaining-pack counter and rewards. SetSpecialOffer must run before Start and the first
 * Update, because both read the offer. For ship offers, the intro animation waits for the
 * demonstrative flight to end. Otherwise it starts at once. The first click or Escape speeds up
 * all DOTween tweens eightfold to skip it. The popup closes itself when the offer is obtained,
 * becomes unavailable, or the scene begins to change.
 */
using System;
using System.Collections;

using DG.Tweening;

using SpecialOffers;

using UI.Shop;
using UI.Rewards;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

namespace UI.Popup
{
    public class SpecialOfferPopup : YesNoPopup
    {
        [SerializeField] Text _description;
        [SerializeField] Text _timeLeft;
        [SerializeField] GameObject _timeLeftRoot;
        [SerializeField] Text _packsRemaining;
        [SerializeField] GameObject _packsRemainingRoot;
        [SerializeField] RewardPanel _rewardPanel;
        [SerializeField] DemonstrativeFlightPanel _demonstrativeFlightPanel;
        [SerializeField] GameObject _saleRoot;
        [SerializeField] GameObject _oldPriceRoot;
        [SerializeField] PricePanel _oldPrice;
        [SerializeField] PricePanel _actualPrice;
        [SerializeField] Text _saleValue;
        [SerializeField] Button _tryShipButton;
        [SerializeField] Transform _buyButton;
        [SerializeField] VerticalCellsUpdater _verticalCellsUpdater;
        [SerializeField] string _salePrefix = "-";
        [SerializeField] string _salePostfix = "%";

        [Inject] SpecialOfferService _specialOfferService;
        [Inject] Utils.Localization.Localizer _localizer;
        [Inject] Biller _biller;
        [Inject] ShipService _shipService;
        [Inject] Services.ShipTrialService _shipTrialService;
        [Inject] PopupManager _popupManager;
        [Inject] IO.IInput _input;

        SpecialOffer _specialOffer;
        bool _animationEnded;

        void Awake()
        {
            // Both price panels use the same localized mask text.
            const string packSaleTag = "%PAY_FOR_STARTERPACK%";
            _oldPrice.SetMask(_localizer.Convert(packSaleTag));
            _actualPrice.SetMask(_localizer.Convert(packSaleTag));

            _demonstrativeFlightPanel.DemonstrativeFlightEnded += OnDemonstrativeFlightEnded;
            EventManager.Attach<BeginSceneChangingEvent>(OnBeginSceneChanging);
        }

        void Start()
        {
            _specialOfferService.SpecialOffersUpdated += OnSpecialOffersUpdated;
            _specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;

            // Start can hide the try button even if SetSpecialOffer activated it. A listener is
            // added only when a trial is available.
            var shipTrialAvailable = _shipTrialService.IsTrialAvailable(_specialOffer);

            if (shipTrialAvailable)
            {
                _tryShipButton.onClick.AddListener(OnTryShipClick);
            }
            else
            {
                _tryShipButton.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            // Refreshed every frame, so the countdown and fake counter stay current without
            // events.
            _timeLeft.text = _specialOffer.GetFormattedTimeLeft();

            if (_specialOffer.IsFake)
            {
                _packsRemaining.text = _specialOffer.FakeAmount.ToString();
            }

            // A mouse-button release anywhere skips the intro. Later releases do nothing.
            if (_input.GetMouseButtonUp(0))
            {
                SkipAnimation();
            }
        }

        void OnDestroy()
        {
            EventManager.Detach<BeginSceneChangingEvent>(OnBeginSceneChanging);
            // DOTween.timeScale is global, so it is reset here in case the popup is destroyed
            // while the skip speed-up is active.
            DOTween.timeScale = 1f;
            // Stops the endless punch tween started in PlayGUIIntro.
            _buyButton.DOKill();

            _specialOfferService.SpecialOffersUpdated -= OnSpecialOffersUpdated;
            _specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
            _demonstrativeFlightPanel.DemonstrativeFlightEnded -= OnDemonstrativeFlightEnded;
        }

        void OnDemonstrativeFlightEnded(Ship ship)
        {
            PlayGUIIntro();
        }

        void OnBeginSceneChanging(BeginSceneChangingEvent e)
        {
            Close();
        }

        /// <summary>
        /// The first Escape only skips the animation. The popup closes on a later press.
        /// </summary>
        public override void OnEscapePressed()
        {
            if (!SkipAnimation())
            {
                base.OnEscapePressed();
            }
        }

        /// <summary>
        /// Returns true only on the first call. It sets all DOTween tweens to 8x speed until
        /// PlayGUIIntro's completion resets it to 1.
        /// </summary>
        bool SkipAnimation()
        {
            if (!_animationEnded)
            {
                _rewardPanel.SkipAnimation();
                DOTween.timeScale = 8f;
                _animationEnded = true;
                return true;
            }
            return false;
        }

        void OnSpecialOfferObtained(string bundleId)
        {
            // The service event may arrive before SetSpecialOffer has assigned an offer, so a null
            // offer is ignored.
            if (_specialOffer == null)
            {
                return;
            }

            if (_specialOffer.BundleId == bundleId)
                Close();
        }

        /// <summary>
        /// Closes as soon as the service no longer lists this offer's bundle as available.
        /// </summary>
        void OnSpecialOffersUpdated()
        {
            if (_specialOfferService.IsSpecialOfferAvailable(_specialOffer.BundleId))
            {
                return;
            }
            Close();
        }

        public void SetSpecialOffer(SpecialOffer specialOffer)
        {
            // Offers whose main icon is a ship wait for the demonstrative flight before the intro.
            // The try button is shown for them.
            var waitForDemonstration = specialOffer.Settings.Reward.MainIconType == Data.SpecialOffer.MainIconType.ShipId;
            _tryShipButton.gameObject.SetActive(waitForDemonstration);
            
            _specialOffer = specialOffer;

            var settings = specialOffer.Settings;
            var bundleId = specialOffer.Data.BundleId;

            _description.text = _specialOffer.GetLocalizedDescription();

            _actualPrice.SetBundle(bundleId);
            // With SalePercents 30, the old price panel gets the bundle with 30 and the label
            // reads "-30%". At 0 both sale elements stay hidden.
            if (settings.SalePercents != 0)
            {
                _oldPrice.SetBundle(bundleId, settings.SalePercents);
                _saleValue.text = $"{_salePrefix}{settings.SalePercents}{_salePostfix}";
            }

            _oldPriceRoot.SetActive(settings.SalePercents != 0);
            _saleRoot.SetActive(settings.SalePercents != 0);

            // The time left is shown only while the pack is Available. The remaining counter also
            // needs a fake pack.
            var packAvailable = specialOffer.Data.State == Data.SpecialOffer.StarterPackState.Available;
            _packsRemainingRoot.SetActive(settings.FakePackExists && packAvailable);
            _timeLeftRoot.SetActive(packAvailable);

            _rewardPanel.SetRewardSettings(settings.Reward);
            if (settings.ChestExists)
                _rewardPanel.AddToBonuses(settings.Chest);

            if (specialOffer.IsFake)
            {
                StartCoroutine(FakePackSpending());
            }

            if (!waitForDemonstration)
            {
                PlayGUIIntro();
            }
        }

        void PlayGUIIntro()
        {
            // Shared completion: starts an endless punch-scale pulse on the buy button, marks the
            // intro finished and restores normal tween speed.
            Action OnComplete = delegate
            {
                // Unity's null check skips the pulse if the button object has been destroyed.
                if (_buyButton != null)
                {
                    _buyButton.DOPunchScale(new Vector3(0.2f, 0.2f, 0f), 1.5f, 0, 0)
                        .SetLoops(-1)
                        .SetEase(Ease.Linear)
                        .Play();
                }

                _animationEnded = true;
                DOTween.timeScale = 1f;
            };


            // If the cell scan has already finished, completion runs at once. Otherwise it runs
            // when the scan ends.
            if (_verticalCellsUpdater.IsCompleted())
            {
                OnComplete();
            }
            else
            {
                _verticalCellsUpdater.PlayScan(() => OnComplete());
            }
        }

        protected override void OnYesButtonClick()
        {
            // Stops with an OK popup when the service reports the reward cannot be applied.
            if (!_specialOfferService.IsRewardCanBeApplied(_specialOffer.BundleId))
            {
                _popupManager.ShowOkPopup("", "%MODIFY_SHIP_NOT_EXISTS%", "%OK%", null);
                return;
            }

            // Rewards containing ships go through CheckBuy first, which is given Obtain as its
            // callback. Other rewards are obtained directly.
            if (_specialOffer.Settings.Reward.ShipIds.Count > 0)
            {
                _shipService.CheckBuy(Obtain, _specialOffer.BundleId);
            }
            else
            {
                Obtain();
            }
        }

        void Obtain()
        {
            _specialOfferService.ObtainSpecialOffer(_specialOffer.BundleId);
        }

        /// <summary>
        /// Moves the fake counter while time remains, then makes one last update after it runs out.
        /// </summary>
        IEnumerator FakePackSpending()
        {
            while (_specialOffer.GetTimeLeft(false) > 0f)
            {
                _specialOffer.UpdateFakeAmount();
                // Integer Random.Range excludes its upper bound, so this always yields 4. The
                // real-time wait ignores time scaling.
                var time = UnityEngine.Random.Range(4, 5);
                yield return new WaitForSecondsRealtime(time);
            }
            _specialOffer.UpdateFakeAmount();
        }

        void OnTryShipClick()
        {
            // Passes the trial durability to the replace check. The trial starts and the popup
            // closes only through its callback.
            _shipService.CheckReplace(() =>
            {
                _shipTrialService.TryShip(_specialOffer.BundleId);
                Close();
            }, _specialOffer.Settings.Reward.TrialDurability);
        }
    }
}
