/// <summary>
/// Result of placing a module; Valid is 0, the default.
/// </summary>
public enum ModulePlacement
{
    Valid,
    BlockedByOthers,
    Invalid,
}
