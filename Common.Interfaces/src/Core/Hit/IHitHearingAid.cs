/*
 * Hearing aid settings for HIT tests: circuit type plus the HFA and AGC frequency sets.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitHearingAid
    {
        HiCircuitType CircuitType { set; get; } // HiCircuitType.Traditonal = AGC frequencies not available
        IEnumerable<int> HfaFrequencies { set; get; }
        IEnumerable<int> AgcFrequencies { set; get; }
    }
}
