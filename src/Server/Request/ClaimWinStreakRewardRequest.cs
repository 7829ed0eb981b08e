/*
 * Claims the win-streak reward for a slot behind a loading popup. A returned hard value replaces
 * the player's and shows a popup when it rose, the slot's claimable flag is reset from the reply,
 * and the hard gain goes to tracking. The reply must echo the slot or the handler throws.
 */
using System;
using System.Collections.Generic;
using Data;
using Data.Boosters;
using Events;
using Extensions;
using Serializer;
using UI.Popup;
using Zenject;

namespace Server.Request
{
    public class ClaimWinStreakRewardRequest : BaseRequest
    {
        [Inject] private PlayerData _playerData;
        [Inject] private PopupManager _popupManager;
        [Inject] private Shipyard _shipyard;

        public override string UrlExtension
        {
            get { return "ClaimWinStreakReward"; }
        }
        
        public override bool NeedsLoadingPopup { get { return true; } }

        public ClaimWinStreakRewardRequest(int slot)
        {
            Parameters[SlotParam] = slot.ToString();
        }

        public override void OnComplete(string result)
        {
            var response =
                CustomSerializer.Deserialize<Dictionary<string, object>>(result);

            // Stays 0 when the reply has no newHard key, so tracking then records a zero reward.
            var hardGain = 0;
            if (response.TryGetValue("newHard", out int hardValue))
            {
                // Gain is taken before the stored value is overwritten; e.g. 120 held and 150
                // returned gives 30.
                hardGain = hardValue - _playerData.HardCurrency;
                _playerData.HardCurrency = hardValue;
                if (hardGain > 0)
                {
                    _popupManager.ShowHardGainPopup(hardGain, false);
                }
            }

            // The slot comes from the reply, not the request; a missing slot aborts before any
            // slot or tracking update.
            if (!response.TryGetValue(SlotParam, out int slot))
            {
                throw new Exception("Invalid response slot");
            }

            var slotData = _shipyard.GetSlotData(slot);
            // An unknown slot skips the flag update and event but still reaches tracking below.
            if (slotData != null)
            {
                // A missing winStreakReward key leaves the out value false, so the slot is marked
                // as not claimable.
                response.TryGetValue("winStreakReward", out bool winStreakReward);
                slotData.CanClaimWinStreakReward = winStreakReward;
                EventManager.Send(new WinStreakRewardClaimEvent());
            }

            TrackerManager.Create(TrackEventName.TE_ShipWinstreakClaim)
                .AddAttribute("RewardCelestium", hardGain)
                .AddCurrentLevel()
                .Flush();

            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(0, hardGain);

        }

        public override void OnError(string error)
        {
        }
    }
}
