namespace GalaxyExploration
{
    /// <summary>
    /// Kind of galaxy the coordinates lead to; one galaxy picture and colour per kind, shown in this
    /// order.
    /// </summary>
    public enum GalacticCoordinatesType
    {
        Common,
        Uncommon,
        Rare,
        Epic,
        Legendary,
    }
}
