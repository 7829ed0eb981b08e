/*
 * Music tracks; Victory and Defeat share the battle results' values.
 */
namespace Audio
{
    public enum Music
    {
        Menu,
        Battle,
        BattleVictory,
        BattleDefeat,

        Victory = BattleVictory,
        Defeat = BattleDefeat,
    }
}
