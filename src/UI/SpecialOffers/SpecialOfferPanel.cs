/*
 * One special offer entry. It shows the offer's localized description once in Start and its time
 * left every frame. A click sends a manual-offer-shown tracking event with the offer's bundle id,
 * opens the offer popup and then calls the optional click callback.
 */
using System;
using SpecialOffers;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace UI.SpecialOffers
{
	public class SpecialOfferPanel : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField] private Text _description;
		[SerializeField] private Text _timer;
		
		#region Injects

		[Inject] private PopupManager _popupManager;

		#endregion

		/// <summary>
		/// Must be assigned before Start runs, because Start and Update both read it.
		/// </summary>
		public SpecialOffer SpecialOffer { private get; set; }
		public Action OnClick { private get; set; }

		private void Start()
		{
			_description.text = SpecialOffer.GetLocalizedDescription();
		}

		private void Update()
		{
			_timer.text = SpecialOffer.GetFormattedTimeLeft();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			var tm = TrackerManager.Instance;
			tm.PrepareEvent(TrackEventName.TE_OfferShownManual);
			tm.AddEventAttribute("OfferID", SpecialOffer.BundleId);
			tm.FlushPreparedEvent();
			
			_popupManager.ShowSpecialOfferPopup(SpecialOffer);
			OnClick?.Invoke();
		}
	}
}
