/*
 * Forwards permitted events to Unity Analytics as custom events. Init does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

namespace Tracking
{
    public class UnityAnalyticsTracker : BaseTracker
    {
        protected override TrackerMask Type => TrackerMask.Unity;

        public override void Init() {
        }

        public override void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes) {
            if (!Granted(eventId))
                return;

            // After the base call, array values are replaced by their length, so a three-element
            // array is sent as 3. The copy then goes through ConvertArray and is sent under the
            // mapped event name.
            base.SendEvent(eventId, attributes);

            var unityAttributes = new Dictionary<string, TrackValue>();
            foreach (var pair in attributes) {
                unityAttributes.Add(pair.Key,
                    pair.Value.GetType() == TrackValue.HETVType.eArray
                        ? new TrackValue(pair.Value.GetAValue().Length)
                        : pair.Value);
            }

            var converted = ConvertArray(eventId, unityAttributes);
            Analytics.CustomEvent(TrackPermissions.Instance.GetTrackEventName(eventId), converted);
        }
    }
}
