/*
 * Sends game events and purchases to the AppsFlyer SDK. SendEvent stops when the inherited Granted
 * check fails for the event. Otherwise it sends the pairs ConvertArray gives as strings, under the
 * name that TrackPermissions gives for the event. TrackRevenue sends one purchase event directly.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AppsFlyerSDK;

namespace Tracking
{
    public class AppsFlyerTracker : BaseTracker
    {
        protected override TrackerMask Type => TrackerMask.AppsFlyer;

        public override void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes)
        {
            if (!Granted(eventId))
                return;

            // Invariant culture keeps decimals with a dot whatever the device locale, e.g. 1.5 and
            // not 1,5. ToDictionary throws if two pairs share a key.
            var values = ConvertArray(eventId, attributes)
                .ToDictionary(pair => pair.Key, pair => System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            AppsFlyer.sendEvent(TrackPermissions.Instance.GetTrackEventName(eventId), values);
        }

        public static void TrackRevenue(Revenue revenue)
        {
            AppsFlyer.sendEvent("af_purchase", new Dictionary<string, string>
            {
                {"af_revenue", revenue.LocalPrice.ToString(CultureInfo.InvariantCulture)},
                {"af_currency", revenue.Currency},
                {"af_content_id", revenue.Sku},
                {"af_order_id", revenue.TransactionId},
            });
        }
    }
}
