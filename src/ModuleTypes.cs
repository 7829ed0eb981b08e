using System;

/// <summary>
/// Bits of the module kinds a blueprint cell accepts (and the kind of a module). Defensive, Support
/// and Operational are the older names the blueprint colours use for the same three bits.
/// </summary>
[Flags]
public enum ModuleTypes
{
    None = 0,
    Blank = None,
    Internal = 1 << 0,
    External = 1 << 1,
    Engine = 1 << 2,
    NormalCell = Internal | External,
    Defensive = External,
    Support = Internal,
    Operational = Engine,
}
