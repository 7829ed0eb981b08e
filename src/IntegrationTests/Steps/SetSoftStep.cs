/*
 * Sets the player's soft currency to a target by sending the server a cheat for the difference,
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
    public class SetSoftStep : TestStep
    {
        [Inject] private ServerManager _serverManager;
        [Inject] private PlayerData _playerData;

        private readonly int _amount;

        public SetSoftStep(int amount)
        {
            _amount = amount;
        }

        protected override IEnumerator InternalExecute()
        {
            // A target of 500 with 800 held sends -300.
            var diff = _amount - _playerData.SoftCurrency;
            if (diff == 0)
            {
                yield break;
            }

            _serverManager.Cheat<GetPlayerValuesRequest>(CheatType.Soft, "", diff);
            yield return AddSubStep(new WaitForEvent<CheatCompleteEvent>());
        }
    }
}
