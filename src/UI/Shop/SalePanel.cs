/*
 * Shows the shop-wide sale banner: one of three roots for no sale, sale or antisale, a countdown,
 * and a first-purchase bonus panel. SetSale stores the settings and activates the matching root.
 * Every frame, Update computes the remaining time from the sale's start and available time against
 * the player's server time. The bonus panel is checked again on each bundle purchase event.
 */
using Data;
using Data.Purchases;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Shop
{
	public class SalePanel : MonoBehaviour
	{
		[SerializeField] private Text _creditsOnFirstBuy;
		[SerializeField] private GameObject _firstBuyPanel;
		[SerializeField] private Text _saleTimeLeft;
		[SerializeField] private Text _antisaleTimeLeft;
		[SerializeField] private GameObject _noneRoot;
		[SerializeField] private GameObject _saleRoot;
		[SerializeField] private GameObject _antisaleRoot;

		[Inject] private PlayerData _playerData;

		private SaleSettings _saleSettings;

		private void Awake()
		{
			// The listener is attached in Awake and detached in OnDestroy, so purchase events
			// still arrive while the panel is disabled.
			EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);
		}

		private void Update()
		{
			if (_saleSettings == null || _saleSettings.Type == SaleType.None)
			{
				return;
			}

			// For example, a start of 1000 plus an available time of 600 at server time 1500
			// leaves 100. Negative results are clamped to zero, so a sale that has ended shows
			// zero.
			var diff = _saleSettings.TimeOfStart + _saleSettings.AvailableTime - _playerData.ServerTime;
			var text = StringUtil.TimeToString(diff < 0 ? 0 : diff);
			switch (_saleSettings.Type)
			{
				case SaleType.Sale:
					_saleTimeLeft.text = text;
					break;
				case SaleType.Antisale:
					_antisaleTimeLeft.text = text;
					break;
			}
		}

		private void OnDestroy()
		{
			EventManager.Detach<BundlePurchaseEvent>(OnBundlePurchased);
		}

		public void SetSale(SaleSettings saleSettings)
		{
			_saleSettings = saleSettings;

			// Null settings are treated the same as no sale.
			switch (_saleSettings?.Type ?? SaleType.None)
			{
				case SaleType.None:
					_noneRoot.SetActive(true);
					_saleRoot.SetActive(false);
					_antisaleRoot.SetActive(false);
					break;
				case SaleType.Sale:
					_saleRoot.SetActive(true);
					_noneRoot.SetActive(false);
					_antisaleRoot.SetActive(false);
					break;
				case SaleType.Antisale:
					_antisaleRoot.SetActive(true);
					_noneRoot.SetActive(false);
					_saleRoot.SetActive(false);
					break;
			}

			ShowFirstBuyPanel();

			if (_saleSettings != null)
			{
				_creditsOnFirstBuy.text = StringUtil.DotFormat(saleSettings.CreditsOnFirst);
			}
		}

		private void ShowFirstBuyPanel()
		{
			// The panel appears only when the sale grants credits on the first purchase and the
			// player is not premium.
			_firstBuyPanel.SetActive(_saleSettings != null && _saleSettings.CreditsOnFirst > 0
			                                               && !_playerData.IsPremium);
		}

		private void OnBundlePurchased(BundlePurchaseEvent obj)
		{
			ShowFirstBuyPanel();
		}
	}
}
