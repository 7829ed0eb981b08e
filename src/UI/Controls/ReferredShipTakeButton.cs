/*
 * Shows a button while the first-time flow is completed and referred ships are waiting to be
 * claimed, and opens the referred ship popup for the first such ship on click. Visibility is
 * recomputed on Start and whenever a referred ship becomes available, is taken, or the tutorial
 * state changes. Each enable plays the entrance animation and, once per ship id per session, shows
 * an info popup anchored to this button when that ship's bundle has a special offer.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Purchases;
using Data.ReferredItems;
using Data.SpecialOffer;
using Purchases;
using SpecialOffers;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class ReferredShipTakeButton : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;
        
        [Inject]
        private PurchasesService _purchasesService;
        
        [Inject]
        private PopupManager _popupManager;

        [Inject]
        private SpecialOfferService _specialOfferService;
        
        [Inject]
        private Settings _settings;

        [Inject]
        private FirstTimeFlow _firstTimeFlow;

        /// <summary>
        /// Static, so the record of ships whose info popup was shown survives this button being
        /// destroyed and recreated, but not an app restart. Ids are only ever added, never removed.
        /// </summary>
        private static readonly List<string> SeenShipIds = new List<string>();

        private void Awake()
        {
            _purchasesService.ReferredShipAvailable += OnReferredShipAvailable;
            _purchasesService.ReferredShipTaken += OnReferredShipTaken;
            _firstTimeFlow.StateChanged += OnTutorialStateChanged;
            
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        private void Start()
        {
            UpdateVisible();
        }

        private void OnDestroy()
        {
            _purchasesService.ReferredShipAvailable -= OnReferredShipAvailable;
            _purchasesService.ReferredShipTaken -= OnReferredShipTaken;
            _firstTimeFlow.StateChanged -= OnTutorialStateChanged;
        }

        private void OnTutorialStateChanged(FlowState state)
        {
            UpdateVisible();
        }

        private void OnClick()
        {
            var availableShips = _purchasesService.GetAvailableReferredShips();
            
            if (availableShips.Count <= 0)
                return;

            var firstShip = availableShips.First();
            
            // The popup is shown when the ship's bundle is found among special offers or in the
            // settings' purchases list; if it is in neither, the click does nothing.
            SpecialOfferSettings specialOffer = _specialOfferService.GetSpecialOfferSettingsForBundle(firstShip.BundleId);
            PurchaseSettings ffaPurchase = _settings.Purchases.FirstOrDefault(x => x.BundleId == firstShip.BundleId);

            if (specialOffer != null)
                _popupManager.ShowReferredShipPopup(availableShips.First().Id);
            
            if (ffaPurchase != null)
                _popupManager.ShowReferredShipPopup(availableShips.First().Id);
        }

        private void UpdateVisible()
        {
            // Deactivating the object also stops OnEnable from running until a later update finds
            // ships, and that is when the info popup check repeats.
            gameObject.SetActive(_firstTimeFlow.IsCompleted() && _purchasesService.GetAvailableReferredShips().Count > 0);
        }
        
        private void OnReferredShipTaken(string s)
        {
            UpdateVisible();
        }

        private void OnReferredShipAvailable(IEnumerable<string> list)
        {
            UpdateVisible();
        }

        private void OnEnable()
        {
            _animator.Play("SellButtonIn");
            
            var availableShips = _purchasesService.GetAvailableReferredShips();
            if (availableShips.Count <= 0)
                return;

            ReferredShip newShip = availableShips.First();
            if (SeenShipIds.Contains(newShip.Id))
                return;
            
            SpecialOfferSettings specialOffer = _specialOfferService.GetSpecialOfferSettingsForBundle(newShip.BundleId);
            
            // The ship is marked seen only when an info popup was actually shown, so ships without
            // a special offer are checked again on every enable.
            if (specialOffer != null)
            {
                _popupManager.ShowReferredShipInfoPopup(availableShips.First().Id, transform);
                SeenShipIds.Add(newShip.Id);
            }
        }
    }
}
