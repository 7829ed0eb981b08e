/*
 * Fills the sale area of one shop item from its purchase settings and the current sale settings.
 * SwitchType runs first and toggles the sale and antisale sub-roots, shows or hides the regular
 * price and recolors the hard-currency graphic. SetTexts then looks for the sale entry whose
 * original bundle id matches this purchase. In a sale, two price panels show the old and new
 * prices and the discount panel shows the sale. In an antisale, the override bundle's purchase is
 * looked up in the settings and the screen shows how its hard amount compares with the original.
 */
using System;
using System.Linq;
using Data.Purchases;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Shop
{
	public class SaleInfoController : MonoBehaviour
	{
		[SerializeField] private SalePercentsPanel _saleValue;
		[SerializeField] private GameObject _saleRoot;
		[SerializeField] private Text _antisaleValue;
		[SerializeField] private GameObject _antisaleRoot;

		[SerializeField] private PricePanel _oldPrice;
		[SerializeField] private PricePanel _newPrice;
		[SerializeField] private GameObject _toHidePrice;

		[SerializeField] private Text _antisaleHard;
		[SerializeField] private Graphic _hard;
		[SerializeField] private Color _hardOnAntisaleColor;
		[SerializeField] private Color _hardDefaultColor;

		[SerializeField] private Image _background;
		[SerializeField] private Color _defaultColor;
		[SerializeField] private Color _saleColor;
		[SerializeField] private Color _antisaleColor;

		[SerializeField] private GameObject _root;

		[Inject] private Localizer _localizer;
		[Inject] private Biller _biller;
		[Inject] private Purchases.PurchasesService _purchasesService;
		[Inject] private Settings _settings;

		public void SetTexts(PurchaseSettings purchaseSettings, SaleSettings saleSettings)
		{
			// The result is null when there are no sale settings or when no entry matches this
			// bundle. Both cases get the default look below.
			var purchaseOnSale = saleSettings?.PurchasesOnSale
				.FirstOrDefault(x => x.OriginalBundleId == purchaseSettings.BundleId);

			SwitchType(saleSettings);

			if (purchaseOnSale == null)
			{
				_background.color = _defaultColor;
				_root.SetActive(false);
				return;
			}

			switch (saleSettings.Type)
			{
				case SaleType.None:
					_background.color = _defaultColor;
					_root.SetActive(false);
					break;
				case SaleType.Sale:
					_background.color = _saleColor;
					_oldPrice.SetBundle(purchaseSettings.BundleId);
					_newPrice.SetBundle(purchaseOnSale.OverrideBundleId);
					_saleValue.SetPurchaseOnSale(purchaseOnSale);
					_root.SetActive(true);
					break;
				case SaleType.Antisale:
					_background.color = _antisaleColor;
					// First throws if no configured purchase has the override bundle id.
					var newPurchase = _settings.Purchases.First(x => x.BundleId == purchaseOnSale.OverrideBundleId);
					var oldHard = purchaseSettings.Hard;
					var newHard = newPurchase.Hard;
					_antisaleHard.text = $"{oldHard}";
					// The float cast keeps the division fractional before rounding to two
					// decimals. For example, a new amount of 150 over an old amount of 100 gives
					// 1.5.
					_antisaleValue.text = _localizer.Convert("%ANTI_SALE_VALUE%",
						Math.Round(newHard / (float) oldHard, 2, MidpointRounding.AwayFromZero));
					_root.SetActive(true);
					break;
			}
		}

		private void SwitchType(SaleSettings saleSettings)
		{
			var isSaleTypeSale = saleSettings != null && saleSettings.Type == SaleType.Sale;
			var isSaleTypeAntisale = saleSettings != null && saleSettings.Type == SaleType.Antisale;

			_saleRoot.gameObject.SetActive(isSaleTypeSale);
			_antisaleRoot.gameObject.SetActive(isSaleTypeAntisale);
			_antisaleValue.gameObject.SetActive(isSaleTypeAntisale);
			// The regular price is hidden only during a sale, where the old and new price panels
			// take its place.
			_toHidePrice.SetActive(!isSaleTypeSale);
			
			_hard.color = isSaleTypeAntisale ? _hardOnAntisaleColor : _hardDefaultColor;
		}
	}
}
