/*
 * Shows a button only while the free offers service reports an offer that needs showing, and opens
 * a FreeOfferPopup for that first offer on click. Awake subscribes to the service's three offer
 * events and OnDestroy unsubscribes. Every event, and each enable, funnels into Refresh, which
 * toggles the whole object and its interactability and starts the idle animation. Awake
 * dereferences the injected service, so injection must already have happened.
 */
using FreeOffers;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class FreeOfferButton : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;
        
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly FreeOffersService _freeOffersService;

        private int _frameCountOnClick;
        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);

            _freeOffersService.FreeOfferAvailable += OnFreeOfferAvailable;
            _freeOffersService.FreeOfferUnavailable += OnFreeOfferUnavailable;
            _freeOffersService.FreeOfferNeedToShow += OnFreeOfferNeedToShow;
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            _freeOffersService.FreeOfferAvailable -= OnFreeOfferAvailable;
            _freeOffersService.FreeOfferUnavailable -= OnFreeOfferUnavailable;
            _freeOffersService.FreeOfferNeedToShow -= OnFreeOfferNeedToShow;
        }

        private void OnFreeOfferNeedToShow(Data.FreeOffers.FreeOfferSettings freeOfferSettings)
        {
            Refresh();
        }

        private void OnFreeOfferUnavailable()
        {
            Refresh();
        }

        private void OnFreeOfferAvailable(Data.FreeOffers.FreeOfferSettings freeOfferSettings)
        {
            Refresh();
        }

        private void OnClick()
        {
            // Ignores a second click within the same rendered frame, so one tap cannot open two
            // popups.
            if (_frameCountOnClick == Time.renderedFrameCount)
                return;
            
            _frameCountOnClick = Time.renderedFrameCount;
            
            // Rechecks the service at click time; if no offer needs showing any more, the click
            // does nothing.
            var firstNeedToShowFreeOffer = _freeOffersService.GetFirstNeedToShowFreeOffer();
            
            if (firstNeedToShowFreeOffer == null)
                return;

            _popupManager.CreatePopup<FreeOfferPopup>().SetFreeOfferSettings(firstNeedToShowFreeOffer);
            
            _button.interactable = true;
        }

        private void Refresh()
        {
            var active = _freeOffersService.GetFirstNeedToShowFreeOffer() != null;
            
            // Deactivating the object hides the button, but a later service event still reaches
            // Refresh because the subscriptions last from Awake to OnDestroy, not from OnEnable to
            // OnDisable.
            gameObject.SetActive(active);
            _button.interactable = active;
            
            if (active)
                _animator.SetBool("IdleAnimationEnabled", true);
        }
    }
}
