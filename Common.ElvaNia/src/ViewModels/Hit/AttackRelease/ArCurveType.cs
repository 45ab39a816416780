/*
 * Bit flags; AttackRelease is Attack | Release, value 3, and covers both.
 */
using System;

namespace Common.ElvaNia.Module.ViewModels.Hit.AttackRelease
{
    [Flags]
    public enum ArCurveType
    {
        Attack = 0x1,
        Release = 0x2,
        AttackRelease = Attack | Release,
    }
}
