/*
 * Sets the player's hard currency to a target by sending the server a cheat for the difference,
 * then waits for the cheat-complete event; nothing is sent when the amount already matches.
 */
using System.Collections;
using Cheats;
using Data;
using Server;
using Server.Request;
using Zenject;

namespace IntegrationTests.Steps
{
    public class SetHardStep : TestStep
    {
        [Inject] private ServerManager _serverManager;
        [Inject] private PlayerData _playerData;

        private readonly int _amount;

        public SetHardStep(int amount)
        {
            _amount = amount;
        }

        protected override IEnumerator InternalExecute()
        {
            // A target of 100 with 30 held sends +70; a target of 10 sends -20.
            var diff = _amount - _playerData.HardCurrency;
            if (diff == 0)
            {
                yield break;
            }

            _serverManager.Cheat<GetPlayerValuesRequest>(CheatType.Hard, "", diff);
            yield return AddSubStep(new WaitForEvent<CheatCompleteEvent>());
        }
    }
}
