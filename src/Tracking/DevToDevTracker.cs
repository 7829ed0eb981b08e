/*
 * Sends game analytics through the DevToDev Analytics API and configures its push manager. Init
 * wires push callbacks and debug-build logging, then initializes analytics. SendEvent drops events
 * that Granted rejects. Level-up gets dedicated calls, and other events become custom events named
 * by TrackPermissions. Static helpers record payments, in-game purchases and currency accruals
 * without an instance.
 */
using System;
using System.Collections.Generic;
using Data;
using DevToDev;
using UnityEngine;
using Zenject;

namespace Tracking
{
    public class DevToDevTracker : BaseTracker
    {
        /// <summary>
        /// Passes user id, level and user-data writes or increments straight to the Analytics API.
        /// </summary>
        class DevToDevUserPropertiesTracker : IUserPropertiesTracker
        {
            public void SetUserId(string userId) => Analytics.UserId = userId;

            public void SetCurrentLevel(int level) => Analytics.CurrentLevel(level);

            public void SetProperty(Dictionary<string, object> data) => Analytics.ActiveUser.SetUserData(data);

            public void SetProperty(string key, object value) => Analytics.ActiveUser.SetUserData(key, value);

            public void IncreaseProperty(string key, int value = 1) =>
                Analytics.ActiveUser.Increment(key, value);
        }

        [Inject] private PlayerData _playerData;

        public override IUserPropertiesTracker UserPropertiesTracker { get; } = new DevToDevUserPropertiesTracker();

        protected override TrackerMask Type => TrackerMask.DevToDev;

        public override void Init() {
            base.Init();

            Analytics.SetActiveLog(Debug.isDebugBuild);

            //Push Manager Setup
            PushManager.PushReceived = PushReceived;
            PushManager.PushOpened = PushOpened;
            PushManager.PushTokenFailed = PushTokenFailed;
            PushManager.PushTokenReceived = PushTokenReceived;

            PushManager.FirebaseSenderId = "YOUR_FIREBASE_SENDER_ID";

            PushManager.PushNotificationsEnabled = true;

            // Analytics Setup
            Analytics.Initialize(
                "YOUR_DEVTODEV_APP_KEY",
                "YOUR_DEVTODEV_SECRET_KEY");
        }

        private void PushTokenReceived(string pushToken) {
        }

        private void PushTokenFailed(string error) {
        }

        private void PushOpened(PushMessage pushMessage, ActionButton actionButton) {
        }

        private void PushReceived(IDictionary<string, string> pushAdditionalData) {
        }

        /// <summary>
        /// Sends the enum's numeric value as the tutorial step, without a Granted check.
        /// </summary>
        public override void SendTutorialEvent(TrackEventName eventId) {
            Analytics.Tutorial((int) eventId);
        }

        public override void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes) {
            if (!Granted(eventId))
                return;

            // Tutorial start and finish send steps -1 and -2 and then also continue on to the
            // generic custom event below.
            switch (eventId) {
                case TrackEventName.TE_TutorialStart:
                    Analytics.Tutorial(-1);
                    break;
                case TrackEventName.TE_TutorialFinish:
                    Analytics.Tutorial(-2);
                    break;
            }

            // Level-up ignores the attributes. It sends the level with both balances, a
            // LevelUpCustom event that adds rating, and the level as user data, then returns
            // before the generic event.
            if (eventId == TrackEventName.TE_LevelUp) {
                Analytics.LevelUp(_playerData.PlayerLevel, new Dictionary<string, int>() { {
                        "balance_credits",
                        _playerData.SoftCurrency
                    }, {
                        "balance_celestium",
                        _playerData.HardCurrency
                    }
                });

                CustomEventParams cep2 = new CustomEventParams();
                cep2.AddParam("level", _playerData.PlayerLevel);
                cep2.AddParam("CurrentCredits", _playerData.SoftCurrency);
                cep2.AddParam("CurrentCelestium", _playerData.HardCurrency);
                cep2.AddParam("CurrentRating", _playerData.Rating);
                Analytics.CustomEvent("LevelUpCustom", cep2);

                Analytics.ActiveUser.SetUserData("level", _playerData.PlayerLevel);
                return;
            }

            CustomEventParams cep = new CustomEventParams();

            // Floats are widened to double and bools are sent as 1 or 0. Undefined and array
            // values are skipped, and any other type throws, so nothing is sent for that event.
            foreach (var pair in attributes) {
                switch (pair.Value.GetType()) {
                    case TrackValue.HETVType.eInt:
                        cep.AddParam(pair.Key, pair.Value.GetIValue());
                        break;
                    case TrackValue.HETVType.eFloat:
                        cep.AddParam(pair.Key, (double)pair.Value.GetFValue());
                        break;
                    case TrackValue.HETVType.eString:
                        cep.AddParam(pair.Key, pair.Value.GetSValue());
                        break;
                    case TrackValue.HETVType.eBool:
                        cep.AddParam(pair.Key, Convert.ToInt32(pair.Value.GetBValue()));
                        break;
                    case TrackValue.HETVType.eUndefined:
                        break;
                    case TrackValue.HETVType.eArray:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            Analytics.CustomEvent(TrackPermissions.Instance.GetTrackEventName(eventId), cep);
        }

        /// <summary>
        /// The decimal price is narrowed to float for the payment call. payments_sum grows by
        /// GetPriceBySKU for the sku rather than by LocalPrice.
        /// </summary>
        public static void TrackRevenue(Revenue revenue) {
            Analytics.RealPayment(revenue.TransactionId, (float)revenue.LocalPrice, revenue.Sku, revenue.Currency);
            Analytics.ActiveUser.Increment("payments_count", 1);
            Analytics.ActiveUser.Increment("payments_sum", GetPriceBySKU(revenue.Sku));
        }

        /// <summary>
        /// Only positive amounts are added and counted as spent. For example, soft 50, hard 0 and
        /// lack true send Credits 50 and Lack 1.
        /// </summary>
        public static void TrackInAppPurchase(string purchaseId, string purchaseType, int amount, int usedHard, int usedSoft, bool lack) {
            var currencyDict = new Dictionary<string, int>();

            if (usedSoft > 0) {
                currencyDict.Add("Credits", usedSoft);
                Analytics.ActiveUser.Increment("spent_credits", usedSoft);
            }

            if (usedHard > 0) {
                currencyDict.Add("Celestium", usedHard);
                Analytics.ActiveUser.Increment("spent_celestium", usedHard);
            }

            if (lack) {
                currencyDict.Add("Lack", 1);
            }

            Analytics.InAppPurchase(purchaseId, purchaseType, amount, currencyDict);
        }

        /// <summary>
        /// The purchase flag picks Purchased or Earned, and non-positive amounts are skipped.
        /// </summary>
        public static void TrackCurrencyAccrual(int soft, int hard, bool purchase) {
            var type = purchase ? AccrualType.Purchased : AccrualType.Earned;
            if (soft > 0) {
                Analytics.CurrencyAccrual(soft, "Credits", type);
            }

            if (hard > 0) {
                Analytics.CurrencyAccrual(hard, "Celestium", type);
            }
        }
    }

    public struct Revenue
    {
        public string Sku { get; set; }
        public string TransactionId { get; set; }
        public decimal LocalPrice { get; set; }
        public string Currency { get; set; }
    }
}
