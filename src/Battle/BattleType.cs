/*
 * Kinds of battle; Battle shares Classic's value, so both names compare equal.
 */
namespace Battle
{
    public enum BattleType
    {
        Classic,
        Practice,
        Mission,
        Class,

        Battle = Classic,
    }
}
