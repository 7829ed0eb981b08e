using System;

namespace Cheats
{
    /// <summary>
    /// A tab is a member without "Column" in its name; the column bits set its grid width.
    /// </summary>
    [Flags]
    public enum CheatTabType
    {
        DoubleColumn = 1 << 8,
        TripleColumn = 1 << 9,

        Common = 1 << 0,
        Other = 1 << 1 | DoubleColumn,
    }
}
