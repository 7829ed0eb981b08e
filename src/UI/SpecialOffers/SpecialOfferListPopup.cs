/*
 * A popup that lists every available special offer as a panel instantiated under a content
 * transform. The list is rebuilt from scratch on Start and whenever offers update or an offer is
 * obtained. Clicking any panel closes this popup.
 */
using SpecialOffers;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace UI.SpecialOffers
{
	public class SpecialOfferListPopup : Popup.Popup
	{
		[SerializeField] private Transform _content;
		[SerializeField] private SpecialOfferPanel _panelPrefab;

		#region Injects

		[Inject] private SpecialOfferService _specialOfferService;
		[Inject] private DiContainer _instantiator;

		#endregion

		private void Start()
		{
			_specialOfferService.SpecialOffersUpdated += OnSpecialOffersUpdated;
			_specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;

			UpdatePanels();
		}

		private void OnDestroy()
		{
			_specialOfferService.SpecialOffersUpdated -= OnSpecialOffersUpdated;
			_specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
		}

		private void UpdatePanels()
		{
			foreach (Transform t in _content)
			{
				// Destroy takes effect at the end of the frame, so the old panels exist alongside
				// the new ones until then.
				Destroy(t.gameObject);
			}
			
			foreach (var so in _specialOfferService.GetAvailableSpecialOffers())
			{
				// Instantiating through the container injects the panel's dependencies, such as
				// its popup manager.
				var panel = _instantiator.InstantiatePrefabForComponent<SpecialOfferPanel>(_panelPrefab);
				panel.transform.SetParent(_content, worldPositionStays: false);
				panel.SpecialOffer = so;
				panel.OnClick = Close;
			}
		}

		private void OnSpecialOfferObtained(string obj)
		{
			UpdatePanels();
		}

		private void OnSpecialOffersUpdated()
		{
			UpdatePanels();
		}
	}
}
