/*
 * Shows a bundle's localized price and currency in a text field, using a two-slot format mask that
 * callers can replace. SetBundle stores the bundle id and sale percents. If the object is
 * inactive, it sets a flag so that OnEnable repeats the call, because a coroutine can only start
 * on an active object. The coroutine hides the price behind a loading indicator until the injected
 * biller reports that it is initialized, then writes the formatted text.
 */
using System.Collections;
using Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Shop
{
	public class PricePanel : MonoBehaviour
	{
		[SerializeField] private Text _price;
		[SerializeField] private GameObject _loading;

		[Inject]
		private Biller _biller;

		/// <summary>
		/// Slot {0} receives the localized price and slot {1} the currency. SetMask replaces this
		/// mask, which affects only prices formatted after the change.
		/// </summary>
		private string _mask = "{0} {1}";

		private string _bundleId;
		private int _salePercents;
		private bool _setPriceOnEnable;

		private void Awake()
		{
			// This placeholder stays on screen if SetBundle is called with a null or empty bundle
			// id while the object is active.
			_price.text = "N/A";
		}

		private void OnEnable()
		{
			if (!_setPriceOnEnable)
			{
				return;
			}

			SetBundle(_bundleId, _salePercents);
			_setPriceOnEnable = false;
		}

		public void SetMask(string mask)
		{
			_mask = mask;
		}

		public void SetBundle(string bundleId, int salePercents = 0)
		{
			_bundleId = bundleId;
			_salePercents = salePercents;

			if (!gameObject.activeInHierarchy)
			{
				_setPriceOnEnable = true;
				return;
			}

			if (string.IsNullOrEmpty(bundleId))
			{
				return;
			}

			StartCoroutine(SetPriceCoroutine(bundleId, salePercents));
		}

		private IEnumerator SetPriceCoroutine(string bundleId, int salePercents = 0)
		{
			if (_biller.IsInitialized())
			{
				_price.enabled = true;
				_loading.SetActiveSafe(false);
			}
			else
			{
				_price.enabled = false;
				_loading.SetActiveSafe(true);
				// Checks once per frame until the biller initializes, and the price text stays
				// disabled until then.
				while (!_biller.IsInitialized())
				{
					yield return null;
				}
				_loading.SetActiveSafe(false);
				_price.enabled = true;
			}
			_price.text = string.Format(_mask,
				_biller.GetLocalizedPrice(bundleId, salePercents),
				_biller.GetLocalizedCurrency(bundleId));
		}
	}
}
