/// <summary>
/// The empty cell value: Blank equals ModuleTypes.None, so an empty cell accepts no module bits.
/// </summary>
public static class CellType
{
    public const ModuleTypes Empty = ModuleTypes.Blank;
}
