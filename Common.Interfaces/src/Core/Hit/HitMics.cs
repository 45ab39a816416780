/*
 * HIT microphones, tied to RemHitMics through ParentEnum, with fixed values 24 and 20.
 */
using Common.Interfaces.Core.RemHit;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// HIT measurement microphones
    /// </summary>
    [ParentEnum(typeof(RemHitMics))]
    public enum HitMics
    {
        Undefined = 0,
        RefMic = 24,
        CouplerMic = 20
    }
}
