using System;

namespace ZalraRo.Runtime
{
    /// <summary>
    /// Overlay groups that need a refresh on the next Tick.
    /// </summary>
    [Flags]
    internal enum DirtyFlags
    {
        None = 0,
        Resources = 1 << 0,
        Hotbar = 1 << 1,
        Context = 1 << 2,
        Forsaken = 1 << 3,
        Food = 1 << 4,
        Carry = 1 << 5,
        Xp = 1 << 6,
        Statuses = 1 << 7,
        Navigation = 1 << 8,
        All = Resources | Hotbar | Context | Forsaken | Food | Carry | Xp | Statuses | Navigation
    }
}
