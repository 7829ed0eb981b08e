/*
 * Sets the player level to a target by sending the injected server manager a level cheat for the
 * difference, then waits for the cheat-complete event; equal levels skip both.
 */
using System.Collections;
using Cheats;
using Data;
using Server;
using Server.Request;
using Zenject;

namespace IntegrationTests.Steps
{
    public class SetLevelStep : TestStep
    {
        [Inject] private PlayerData _playerData;

        private readonly int _level;

        public SetLevelStep(int level)
        {
            _level = level;
        }

        protected override IEnumerator InternalExecute()
        {
            // Going to level 5 from level 3 sends +2; going to level 1 from 3 sends -2.
            var diff = _level - _playerData.PlayerLevel;
            if (diff == 0)
            {
                yield break;
            }

            ServerManager.Cheat<GetPlayerValuesRequest>(CheatType.Level, "", diff);
            yield return AddSubStep(new WaitForEvent<CheatCompleteEvent>());
        }
    }
}
