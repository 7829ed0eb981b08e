/*
 * While enabled, asks the server for a class battle on the battle manager's current slot. When an
 * EnemyShipLoaded event arrives, it starts the battle with the loaded enemy and the slot's ship
 * data. Disabling detaches the listener, so events that arrive while hidden are ignored.
 */
using Data;
using UnityEngine;
using Zenject;
using Server.Request;
using Utils.ReplayRecord;

namespace UI.Battle
{
    public class ClassBattlePrepareMenu : MonoBehaviour
    {
        [Inject] private readonly BattleManager _battleManager;
        [Inject] private readonly ServerManager _serverManager;
        [Inject] private readonly PlayerData _playerData;
        [Inject] private readonly Shipyard _shipyard;

        private void OnEnable()
        {
            // Attaching before sending puts the listener in place before any reply.
            EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
            var slot = _battleManager.BattleSlot;
            _serverManager.Send(new FindClassBattleRequest(slot));
            ReplayRecordManager.Instance.Init();
        }

        private void OnDisable()
        {
            EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
        }

        private void OnEnemyShipLoaded(EnemyShipLoaded e)
        {
            var slot = _battleManager.BattleSlot;
            var playerData = _shipyard.GetSlotData(slot).GetOpponentData();
            // The player's own module data replaces the modules in the data read from the slot.
            playerData.ModulesData = _playerData.ModulesData;
            var enemyData = e.EnemyData;

            EventManager.Send(new StartBattleEvent
            {
                EnemyData = enemyData,
                PlayerData = playerData
            });
        }
    }
}
