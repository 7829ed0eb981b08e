/*
 * A shop button that opens the first available special offer and shows how long that offer has
 * left. It turns itself off whenever the offer service has no available offer, and it checks again
 * when offers update or an offer is obtained. After the biller confirms a purchase, the button
 * stores that bundle id and ignores clicks until the matching bundle purchase event arrives.
 */
using Data;
using SpecialOffers;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.SpecialOffers
{
	[RequireComponent(typeof(Button))]
	public class SpecialOfferButton : MonoBehaviour
	{
		[SerializeField] private Animator _animator;
		[SerializeField] private Text _timeLeft;

		#region Injects

		[Inject] private PlayerData _playerData;
		[Inject] private PopupManager _popupManager;
		[Inject] private SpecialOfferService _specialOfferService;
		[Inject] private Biller _biller;

		#endregion

		private Button _button;
		private SpecialOffer _specialOffer;
		/// <summary>
		/// Holds the bundle id the biller has confirmed but that has not yet been reported as
		/// purchased. While it is non-null, clicks do nothing.
		/// </summary>
		private string _confirmedPurchaseInProgress;

		private void Awake()
		{
			_button = GetComponent<Button>();

			// Subscribing in Awake rather than OnEnable keeps these handlers live after the button
			// deactivates itself, so they can switch it back on.
			_specialOfferService.SpecialOffersUpdated += OnSpecialOfferUpdated;
			_specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;
			_biller.PurchaseConfirmed += OnPurchaseConfirmed;
			EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchase);

			_button.onClick.AddListener(OnClick);
		}

		private void Start()
		{
			OnSpecialOfferUpdated();
		}

		private void OnEnable()
		{
			_animator.Play("SellButtonIn");
		}

		private void Update()
		{
			// Update runs only while the object is active, and OnSpecialOfferUpdated keeps it
			// active only when an offer exists.
			_timeLeft.text = _specialOffer.GetFormattedTimeLeft();
		}

		private void OnDestroy()
		{
			_specialOfferService.SpecialOffersUpdated -= OnSpecialOfferUpdated;
			_specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
			_biller.PurchaseConfirmed -= OnPurchaseConfirmed;
			EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchase);
		}

		private void OnPurchaseConfirmed(string bundleId)
		{
			_confirmedPurchaseInProgress = bundleId;
		}

		private void OnBundlePurchase(BundlePurchaseEvent bundlePurchaseEvent)
		{
			// Only the event for the same bundle clears the block; purchases of other bundles
			// leave it set.
			if (_confirmedPurchaseInProgress == bundlePurchaseEvent.BundleId)
			{
				_confirmedPurchaseInProgress = null;
			}
		}

		private void OnSpecialOfferObtained(string s)
		{
			OnSpecialOfferUpdated();
		}

		private void OnSpecialOfferUpdated()
		{
			_specialOffer = _specialOfferService.GetFirstAvailableSpecialOffer();
			gameObject.SetActive(_specialOffer != null);
		}

		private void OnClick()
		{
			if (_confirmedPurchaseInProgress != null)
			{
				return;
			}

			_specialOfferService.ShowPopup(_specialOffer);
		}
	}
}
