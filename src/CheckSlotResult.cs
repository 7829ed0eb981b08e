/// <summary>
/// Five possible results of checking a slot, from Empty to Replaceable.
/// </summary>
public enum CheckSlotResult
{
    Empty,
    Locked,
    NonReplaceable,
    Obtainable,
    Replaceable,
}
