/*
 * Trial state for one ship, filled from JSON through private setters. The server sends the time
 * left for the try and buy offers. UpdateLocalTime must run before the availability checks, so
 * that the end times are rebased on the local clock.
 */
using Newtonsoft.Json;
using Services;

namespace Data.ShipTrial
{
	public class ShipTrialData
	{
		[JsonProperty("id")]
		public string Id { get; private set; }
		
		[JsonProperty("st")]
		public ShipTrialState State { get; private set; }
		
		[JsonProperty("tet")]
		public long TryOfferEndTime { get; private set; }
		
		[JsonProperty("ttl")]
		public long TryOfferTimeLeft { get; private set; }
		
		[JsonProperty("bet")]
		public long BuyOfferEndTime { get; private set; }
		
		[JsonProperty("btl")]
		public long BuyOfferTimeLeft { get; private set; }

		[JsonProperty("slot")] 
		public long ShipSlot { get; private set; }

		/// <summary>
		/// End time equals the current RealtimeSinceStartup plus the time left, cast to long so any
		/// fraction is dropped. Example: 100 plus 50 left gives an end time of 150.
		/// </summary>
		public void UpdateLocalTime(ITimeService timeService)
		{
			TryOfferEndTime = (long)(timeService.RealtimeSinceStartup + TryOfferTimeLeft);	
			BuyOfferEndTime = (long)(timeService.RealtimeSinceStartup + BuyOfferTimeLeft);	
		}
		
		public bool IsAvailableToTry(ITimeService timeService)
		{
			// && binds tighter than ||, so the Preview state counts as available with no time
			// check. AvailableToTry counts only before TryOfferEndTime.
			return State == ShipTrialState.Preview || State == ShipTrialState.AvailableToTry && timeService.RealtimeSinceStartup < TryOfferEndTime;
		}

		public bool IsAvailableToBuy(ITimeService timeService)
		{
			return State == ShipTrialState.AvailableToBuy && timeService.RealtimeSinceStartup < BuyOfferEndTime;
		}

		public void SetUnavailable()
		{
			State = ShipTrialState.Unavailable;
		}
	}
}
