/*
 * Buys an exchange pack by id and, from the reply, replaces the exchange data and the player's
 * soft and hard currency, shows the soft gain and reports the trade to the tracker and analytics.
 * Injected services are set after construction, so only OnComplete uses them.
 */
using Data;
using Zenject;

namespace Server.Request
{
	public class BuyExchangePackRequest : BaseRequest<Response.BuyExchangePackResponse>
	{
		[Inject] private readonly ExchangeService _exchangeService;
		[Inject] private readonly UI.Popup.PopupManager _popupManager;
		[Inject] private readonly PlayerData _player;

		private readonly string _packId;

		public BuyExchangePackRequest(string packId, bool needsLoadingPopup)
		{
			NeedsLoadingPopup = needsLoadingPopup;
			_packId = packId;
			Parameters["id"] = packId;
		}

		public override string UrlExtension
		{
			get { return "BuyExchangePack"; }
		}

		/// <summary>
		/// Get-only auto property, assignable in the constructor only.
		/// </summary>
		public override bool NeedsLoadingPopup { get; }

		protected override void OnComplete(Response.BuyExchangePackResponse response)
		{
			_exchangeService.UpdateData(response.ExchangeData);

			var soft = _player.SetSoft(response.NewSoft);
			var hard = _player.SetHard(response.NewHard);

			_popupManager.ShowSoftGainPopup(soft);

			// The value from SetHard is negated to give the cost; for example, if it returns -50,
			// 50 is reported.
			var hardDelta = -hard;

			TrackerManager.Create(TrackEventName.TE_CelestiumCreditsExchange)
				.AddAttribute("CelestiumCost", hardDelta)
				.AddAttribute("RewardCredits", soft)
				.AddCurrentLevel()
				.Flush();

			AnalyticsManager.Instance.TrackCurrencyUse("CelestiumCreditsExchange", hardDelta, 0, _packId);
			AnalyticsManager.Instance.TrackCurrencyAccrual(soft, 0);
		}
	}
}
