/*
 * REM microphones linked to RemHitMics; the Both members OR the probe and reference values, so
 * LeftBoth is 5 | 9 = 13 and RightBoth is 6 | 10 = 14.
 */
using Common.Interfaces.Core.RemHit;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Rem
{
    /// <summary>
    /// REM measurement microphones
    /// </summary>
    [ParentEnum(typeof(RemHitMics))]
    public enum RemMics
    {
        Undefined = 0,
        LeftProbe = 5,
        LeftRef = 9,
        RightProbe = 6,
        RightRef = 10,
        LeftBoth = (LeftProbe | LeftRef),
        RightBoth = (RightProbe | RightRef),
        All = 31,
    }
}
