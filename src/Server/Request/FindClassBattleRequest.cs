/*
 * Starts a class battle for a slot: the server picks an opponent, charges the entry and returns
 * new matchmaking data. On success the handler refreshes matchmaking, applies the new balances,
 * tracks the costs and raises an event with the opponent and rating. A null reply or opponent
 * instead shows an error popup whose button closes the doors and returns to the player menu.
 */
using Data;
using Events;
using Extensions;
using Server.Response;
using UI;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Server.Request
{
    public class FindClassBattleRequest : BaseRequest<FindClassOpponentResponse>
    {
        [Inject] private readonly MatchmakingService _matchmakingService;
        [Inject] private readonly BlueprintDatabase _blueprintDatabase;
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly PlayerData _player;
        [Inject] private readonly Shipyard _shipyard;
        
        public FindClassBattleRequest(int slot)
        {
            Parameters[SlotParam] = slot.ToString();
        }

        public override bool NeedsLoadingPopup { get { return true; } }

        public override string UrlExtension
        {
            get { return "FindClassOpponent"; }
        }

        protected override void OnComplete(FindClassOpponentResponse response)
        {
            // A null reply and a reply without an opponent are handled alike, before any state is
            // changed.
            if (response?.Opponent == null)
            {
                Debug.LogWarning("OpponentFound response/opponent is null!");
                OnOpponentNotFound();
                return;
            }

            var rating = response.Rating;
            _matchmakingService.UpdateData(response.ClassBattleData);

            // SetSoft and SetHard return the change, so a charge is negative and is negated into
            // a cost.
            var softCost = _player.SetSoft(response.NewSoft.ToInt());
            var hardCost = _player.SetHard(response.NewHard.ToInt());
            SendAnalytics(-softCost, -hardCost);

            EventManager.Send(new EnemyShipLoaded(response.Opponent, 0, rating));
        }

        public override void OnError(string error)
        {
        }

        private void OnOpponentNotFound()
        {
            _popupManager.ShowErrorPopup("%ERROR%", "%NO_OPPONENT%", "%OK%",
                () => { Doors.Instance.CloseAndChangeScene(SceneName.PlayerMenu); });
        }

        private void SendAnalytics(int softPrice, int hardPrice)
        {
            // Names the ship from the shipyard's current slot, not from the slot sent in the
            // request.
            var blueprint = _blueprintDatabase.GetBlueprint(_shipyard.CurrentSlotData.Blueprint);
            var myShipClass = blueprint.Class.ToString();
            TrackerManager.Create(TrackEventName.TE_ClassBattleStart)
                .AddAttribute("MyShip", blueprint.name)
                .AddAttribute("MyShipClass", myShipClass)
                .AddAttribute("CreditsCost", softPrice)
                .AddAttribute("CelestiumCost", hardPrice)
                .AddCurrentLevel()
                .Flush();

            // Currency-use tracking fires only when something was charged; with both costs 0 it is
            // skipped, while the start event above is sent either way.
            if (softPrice > 0 || hardPrice > 0)
            {
                BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse(
                    "ClassBattleStart", hardPrice, softPrice, $"ClassBattle{myShipClass}");
            }

        }
    }
}
