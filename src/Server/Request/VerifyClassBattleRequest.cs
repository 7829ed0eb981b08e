/*
 * Verifies a class-battle replay, updates the slot's win-streak flag, shows a victory or defeat
 * popup and reports the result. Afterwards it asks matchmaking to check the last free battle for
 * the player's ship. A reply containing "Cheater" is replaced by an empty response instead of
 * being parsed, and a cheater's victory shows the victory popup with no rewards. Rewards are read
 * from the "delta" entry of the resource map only on a victory without cheating; a defeat reports
 * an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Battle;
using Data;
using Data.Fetchers;
using Data.Purchases;
using Extensions;
using GameResources;
using Server.Response;
using Serializer;
using Tracking;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Server.Request
{
    public class VerifyClassBattleRequest : BaseRequest
    {
        [Inject] private readonly Shipyard _shipyard;
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly MatchmakingService _matchmakingService;
        [Inject] private readonly GameResourceFetcher _gameResourceFetcher;
        
        private readonly int _slot;
        private readonly BattleEndContext _context;

        public VerifyClassBattleRequest(string replay, int slot, BattleEndContext battleEndContext)
        {
            Parameters["replay"] = replay;
            _slot = slot;
            _context = battleEndContext;
        }

        public override string UrlExtension => "VerifyClassBattle";

        public override void OnComplete(string result)
        {
            // Checked on the raw string before deserializing, so a cheater reply is never parsed.
            bool cheater = result.Contains("Cheater");
            var response = cheater
                ? new VerifyClassBattleResponse()
                : Deserialize<VerifyClassBattleResponse>(result);

            // Also runs for cheater replies, with the ResourceMap of the freshly constructed
            // response.
            _gameResourceFetcher.FetchLootTableResult(response.ResourceMap);
            
            var winStreak = response.WinStreakReward;
            SlotData slot = _shipyard.GetSlotData(_slot);
            if (slot != null)
            {
                bool prevValue = slot.CanClaimWinStreakReward;
                slot.CanClaimWinStreakReward = winStreak;
                // Analytics fires only when the flag changes from false to true.
                if (!prevValue && winStreak)
                {
                    TrackerManager.PrepareEvent(TrackEventName.TE_ShipWinstreakButton);
                    TrackerManager.AddEventAttribute("Ship", slot.CurrentBuildData.Main.Blueprint);
                    TrackerManager.AddEventAttribute("Slot", _slot);
                    TrackerManager.FlushPreparedEvent();
                }
            }

            List<GameResource> reward;
            if (_context.IsVictory)
            {
                if (cheater)
                {
                    reward = new List<GameResource>();
                }
                else
                {
                    // The delta entry is turned back into a string and deserialized into the
                    // reward list.
                    reward = Deserialize<List<GameResource>>(response.ResourceMap["delta"].ToString());
                }
                _popupManager.ShowClassBattleVictoryPopup(reward, _context);
            }
            else
            {
                reward = new List<GameResource>();
                _popupManager.ShowClassBattleDefeatPopup(_context);
            }
           
            SendAnalytics(_context, reward, response.WinStreakCount);
            _matchmakingService.CheckLastFreeBattle(_context.PlayerShip);
        }
        
        public override void OnError(string error)
        {
        }

        private void SendAnalytics(BattleEndContext context, List<GameResource> reward, long winStreak)
        {
            // Only the first chip entry counts, and none gives 0; the lootbox attribute takes the
            // first galactic coordinates entry and is null when there is none.
            int chip = reward.FirstOrDefault(x => x.GameResourceType == GameResourceType.Chip)?.Count ?? 0;
            var scheme =
                reward.FirstOrDefault(x => x.GameResourceType == GameResourceType.GalacticCoordinates);
            
            TrackerManager.PrepareEvent(TrackEventName.TE_ClassBattleEnd);
            TrackerManager.AddEventAttribute("MyShip", context.PlayerShip.name);
            TrackerManager.AddEventAttribute("EnemyShip", context.EnemyShip.name);
            TrackerManager.AddEventAttribute("Result", context.IsVictory ? "Win": "Lose");
            TrackerManager.AddEventAttribute("WinStreak", winStreak.ToInt());
            TrackerManager.AddEventAttribute("RewardChip", chip);
            TrackerManager.AddEventAttribute("RewardLootbox", scheme?.ItemId);
            
            TrackerManager.AddCurrentLevel();
            TrackerManager.FlushPreparedEvent();
        } 
    }
}
