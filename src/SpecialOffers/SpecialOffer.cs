/*
 * Wraps one stored offer record and its settings to answer deeplink presence, remaining time,
 * formatted time, localized text and a shrinking fake pack counter. _playerData and _localizer
 * come from Zenject field injection, not the constructor. An instance must therefore be injected
 * before fake-aware GetTimeLeft, GetLocalizedDescription or UpdateFakeAmount runs.
 */
using System;
using Data.SpecialOffer;
using Utils;
using Utils.Localization;
using Zenject;

namespace SpecialOffers
{
    public class SpecialOffer
    {
        public SpecialOffer(StarterPackData data, SpecialOfferSettings settings) {
            Data = data;
            Settings = settings;
        }
        
        [Inject] private Data.PlayerData _playerData;

        [Inject] private Localizer _localizer;
        
        /// <summary>
        /// Null-conditional access means a missing Settings or Conditions yields false rather than
        /// throwing.
        /// </summary>
        public bool HasDeeplink => !string.IsNullOrEmpty(Settings?.Conditions?.DeeplinkId);

        public StarterPackData Data { get; }
        public SpecialOfferSettings Settings { get; }
        public string BundleId => Data.BundleId;

        public bool IsFake => Settings.FakePackExists;
        public int FakeAmount => Data.FakePackSizeLeft;

        /// <summary>
        /// Real expiry uses the local clock since startup, while the fake window uses server time.
        /// For example, start 1000, window 3600 and server 2000 give 2600, and that wins over a
        /// 5000 real remainder.
        /// </summary>
        public float GetTimeLeft(bool ignoreFakeTime = false) {
            float timeLeft = Data.ExpiredTime - UnityEngine.Time.realtimeSinceStartup;
            if (!ignoreFakeTime && IsFake) {
                var fakeTimeLeft = Data.TimeOfStart + Settings.FakePackAvailableTime - _playerData.ServerTime;
                timeLeft = UnityEngine.Mathf.Min(timeLeft, fakeTimeLeft);
            }

            return timeLeft;
        }

        public string GetFormattedTimeLeft() {
            float timeLeft = GetTimeLeft(true);
            // A negative remainder gives null. Zero is still formatted.
            return timeLeft < 0 ? null : StringUtil.TimeToString(timeLeft);
        }

        public string GetLocalizedDescription() {
            return _localizer.Convert(Settings.DescriptionId);
        }

        /// <summary>
        /// With FakePackSize 100, window 3600 and 900 gone, the target is 75. A zero counter jumps
        /// straight to that target. Otherwise the counter drops by a random 0..(left - target),
        /// since the integer Random.Range excludes its upper bound, and it is then clamped at zero.
        /// </summary>
        public void UpdateFakeAmount() {
            float timeGone = UnityEngine.Mathf.Abs(_playerData.ServerTime - Data.TimeOfStart);
            int actualFakeAmount = UnityEngine.Mathf.Abs((int)(Settings.FakePackSize *
                (1 - timeGone / Settings.FakePackAvailableTime)));

            if (Data.FakePackSizeLeft == 0) {
                Data.FakePackSizeLeft = actualFakeAmount;
            }

            var maxRemoveFakeCount = Data.FakePackSizeLeft - actualFakeAmount;
            Data.FakePackSizeLeft -= UnityEngine.Random.Range(0, maxRemoveFakeCount + 1);
            if (Data.FakePackSizeLeft < 0)
                Data.FakePackSizeLeft = 0;
        }
    }
}
