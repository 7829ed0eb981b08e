/*
 * Sends a battle replay for verification and turns the reply into a BattleRewardEvent. An empty or
 * null reply gives an error event, and a reply containing "Cheater" gives a cheater event. Any
 * other reply is parsed for soft gain, experience and ratings. When the reply has a win-streak
 * flag, it is stored on the slot's data, and the win-streak analytics event fires only when the
 * flag changes from false to true.
 */
using Battle;
using Data;
using Extensions;
using Serializer;
using Zenject;

namespace Server.Request
{
    public class VerifyBattleRequest : BaseRequest
    {
        [Inject] private Shipyard _shipyard;
        
        private readonly int _slot;
        
        public VerifyBattleRequest(string replay, int slot)
        {
            Parameters["replay"] = replay;
            _slot = slot;
        }

        public override string UrlExtension => "VerifyBattleResult";

        public override void OnComplete(string result)
        {
            // Checked first so that Contains is never called on a null reply.
            if (string.IsNullOrEmpty(result))
            {
                EventManager.Send(
                    new BattleRewardEvent
                    {
                        Cheater = false,
                        Error = true
                    });
            }
            else if (result.Contains("Cheater"))
            {
                EventManager.Send(new BattleRewardEvent {Cheater = true});
            }
            else
            {
                var json = CustomSerializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(result);
                json.TryGetValue("rewardMoney", out int softGain);
                json.TryGetValue("xp", out int xp);
                json.TryGetValue("rating", out int rating);
                json.TryGetValue("enemyRating", out int enemyRating);
                if (json.TryGetValue("winStreakReward", out bool canClaimReward))
                {
                    SlotData slotData = _shipyard.GetSlotData(_slot);
                    // A slot with no data skips the flag update and analytics, but the reward
                    // event is still sent.
                    if (slotData != null)
                    {
                        bool prevValue = slotData.CanClaimWinStreakReward;
                        slotData.CanClaimWinStreakReward = canClaimReward;
                        // Fires only on the false-to-true change, so a flag that is already true
                        // stays quiet on later wins.
                        if (!prevValue && canClaimReward)
                        {
                            var trackerManager = TrackerManager.Instance;
                            trackerManager.PrepareEvent(TrackEventName.TE_ShipWinstreakButton);
                            trackerManager.AddEventAttribute("Ship",  slotData.CurrentBuildData.Main.Blueprint);
                            trackerManager.AddEventAttribute("Slot",  _slot);
                            trackerManager.FlushPreparedEvent();
                        }
                    }
                }
                
                EventManager.Send(new BattleRewardEvent { SoftGain = softGain, ExperienceGain = xp, Rating = rating, EnemyRating = enemyRating });
            }
        }

        public override void OnError(string error)
        {
        }
    }
}
