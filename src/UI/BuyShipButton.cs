/*
 * Shows a button for a ship trial that can be bought, with a countdown to the end of the offer.
 * The button hides when the trial service reports nothing to buy or when the countdown runs out,
 * and clicking it opens the purchase popup for that trial.
 */
using System.Collections;
using DG.Tweening;
using Services;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI
{
	[RequireComponent(typeof(Button))]
	public class BuyShipButton : MonoBehaviour
	{
		[SerializeField]
		private Animator _animator;

		[SerializeField]
		private Text _timeLeft;

		[Inject]
		private ShipTrialService _shipTrialService;
		[Inject]
		private ITimeService _timeService;

		private Button _button;
		private Data.ShipTrial.ShipTrialData _shipTrialData;
		private Coroutine _coroutine;

		private void Awake()
		{
			_button = GetComponent<Button>();
			_button.onClick.AddListener(ShowBuyTrialShipPopup);
			// Subscribed in Awake and removed in OnDestroy, so updates still arrive while the
			// object is inactive and can reactivate it.
			_shipTrialService.ShipTrialsUpdated += OnShipTrialsUpdated;
		}

		private void OnEnable()
		{
			OnShipTrialsUpdated();

			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
			}

			// OnShipTrialsUpdated may have just deactivated the object, so the countdown starts
			// only if it is still active.
			if (gameObject.activeSelf)
			{
				_animator.Play("SellButtonIn");
				_coroutine = StartCoroutine(TimeLeftCoroutine(_shipTrialData.BuyOfferEndTime));
			}
		}

		private void OnDestroy()
		{
			_shipTrialService.ShipTrialsUpdated -= OnShipTrialsUpdated;
		}

		private void OnShipTrialsUpdated()
		{
			_shipTrialData = _shipTrialService.GetAvailableToBuy();
			var isActive = (_shipTrialData != null);
			gameObject.SetActive(isActive);
		}

		private IEnumerator TimeLeftCoroutine(float endTime)
		{
			// The end time is compared on the same realtime clock; the label refreshes once per
			// real second and the button hides at zero.
			var time = endTime - _timeService.RealtimeSinceStartup;

			while(time > 0)
			{
				_timeLeft.text = Utils.StringUtil.TimeToString(time);
				yield return new WaitForSecondsRealtime(1);
				time = endTime - _timeService.RealtimeSinceStartup;
			}

			gameObject.SetActive(false);
		}

		private void ShowBuyTrialShipPopup()
		{
			if (_shipTrialData != null)
			{
				BehaviourSingleton<PopupManager>.Instance.ShowBuyTrialShipPopup(_shipTrialData.Id, null);
			}
		}
	}
}
