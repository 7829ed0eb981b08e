namespace ShipBuilding.Modules
{
    /// <summary>
    /// Effectiveness of a weapon against a defence (or of a defence against a weapon).
    /// </summary>
    public enum ModuleStats
    {
        Off,
        Weak,
        Normal,
        Strong,
    }
}
