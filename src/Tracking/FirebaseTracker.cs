/*
 * Sends analytics events and user properties to Firebase Analytics. Init checks Firebase's
 * dependencies and keeps the default app only when they are available. SendEvent drops an event
 * when the base tracker's Granted check fails or no app was kept, so Init must run before events
 * can reach Firebase. Each attribute value is converted to a Firebase parameter according to its
 * TrackValue type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase;
using Firebase.Analytics;
using UnityEngine;
using Zenject;

namespace Tracking
{
    public class FirebaseTracker : BaseTracker
    {
        /// <summary>
        /// Forwards the user id and properties directly to FirebaseAnalytics, without checking
        /// whether Init found the dependencies.
        /// </summary>
        class FirebaseUserPropertiesTracker : IUserPropertiesTracker
        {
            public void SetUserId(string userId) => FirebaseAnalytics.SetUserId(userId);

            /// <summary>
            /// The level is stored as the text of the number, so level 7 is sent as "7".
            /// </summary>
            public void SetCurrentLevel(int level) => SetProperty("level", level.ToString());

            public void SetProperty(Dictionary<string, object> data) {
                foreach (var pair in data) {
                    SetProperty(pair.Key, pair.Value);
                }
            }

            /// <summary>
            /// Values are sent as their ToString text, and a null value is passed on as null.
            /// </summary>
            public void SetProperty(string key, object value) => FirebaseAnalytics.SetUserProperty(key, value?.ToString());

            public void IncreaseProperty(string key, int value = 1) {
            }
        }

        private FirebaseApp _app;

        public override IUserPropertiesTracker UserPropertiesTracker { get; } = new FirebaseUserPropertiesTracker();
        
        protected override TrackerMask Type => TrackerMask.Firebase;

        public override void Init() {
            base.Init();
            DependencyStatus dependencyStatus = FirebaseApp.CheckDependencies();
            if (dependencyStatus == DependencyStatus.Available) {
                _app = FirebaseApp.DefaultInstance;
            }
            else {
                Debug.LogError(String.Format(
                    "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        }

        public override void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes) {
            if (!Granted(eventId))
                return;

            // _app is still null if Init was not called or the dependency check failed, so the
            // event is silently dropped.
            if (_app == null)
                return;

            Parameter[] parameters = attributes
                .Select((pair, i) => TrackValueToParameter(pair.Key, pair.Value))
                .ToArray();

            // The name sent to Firebase comes from TrackPermissions, not from the enum name.
            FirebaseAnalytics.LogEvent(TrackPermissions.Instance.GetTrackEventName(eventId), parameters);
        }

        private static Parameter TrackValueToParameter(string paramName, TrackValue value) {
            switch (value.GetType()) {
                case TrackValue.HETVType.eInt:
                    // Ints and bools are sent as long and floats as double, so the numeric
                    // Parameter constructors are used.
                    return new Parameter(paramName, (long)value.GetIValue());
                case TrackValue.HETVType.eFloat:
                    return new Parameter(paramName, (double)value.GetFValue());
                case TrackValue.HETVType.eString:
                    return new Parameter(paramName, value.GetSValue());
                case TrackValue.HETVType.eBool:
                    // A bool becomes 1 for true and 0 for false.
                    return new Parameter(paramName, (long)Convert.ToInt32(value.GetBValue()));
                case TrackValue.HETVType.eArray:
                    // Array elements are joined with commas, so {1, 2, 3} is sent as the string
                    // "1,2,3".
                    return new Parameter(paramName, string.Join(",", value.GetAValue()));
                default:
                    // An unrecognised type throws here, so no part of that event is logged.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
