/*
 * HIT standards taking AudStandard's numbers, so casts between the two enums keep their meaning.
 */
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Hit
{
    [ParentEnum(typeof(AudStandard))]
    public enum HitStandard
    {
        Undefined = 0,
        ANSI = AudStandard.ANSI,
        IEC = AudStandard.IEC,
        BIS = AudStandard.BIS
    }
}
