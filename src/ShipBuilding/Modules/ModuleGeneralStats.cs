namespace ShipBuilding.Modules
{
    /// <summary>
    /// Rating of a module's general stat shown in its description; Off hides the stat.
    /// </summary>
    public enum ModuleGeneralStats
    {
        Off,
        Low,
        Medium,
        High,
    }
}
