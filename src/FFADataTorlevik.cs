/*
 * Data for one FFA result: xp and hard rewards, ffaCD, names destroyed by the player, and replay
 * entries of nickname, target and ships flagged commander or alive.
 */
using System.Collections.Generic;

public class FFADataTorlevik
{
    public class FFAReplayTorlevik
    {
        public string nickname;
        public string target;
        public List<FFAShips> ships;
    }

    public class FFAShips
    {
        public bool commander;
        public bool alive;
        public string ship;
    }

    public int xpReward;
    public int hardReward;
    public int ffaCD;
    public List<string> destroyedByPlayer;
    public List<FFAReplayTorlevik> replay;
}
