/*
 * Booster kinds: one for module upgrade probability and two for parameter upgrade prices.
 */
namespace Data.Boosters
{
    public enum BoosterType
    {
        ModuleUpgradeProbability,
        ModuleParameterUpgradeSoftPrice,
        ModuleParameterUpgradeChipsPrice,
    }
}
