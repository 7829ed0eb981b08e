/*
 * Where a module is shown; TechTree is 0 and is what LevelTieredVisibility.AlwaysVisible names.
 */
namespace Data
{
    public enum ModuleVisibility
    {
        TechTree,
        BlackMarket,
    }
}
