/*
 * Two rarity levels; Common is 0, the default.
 */
namespace GalaxyExploration
{
    public enum RareType
    {
        Common,
        Rare,
    }
}
