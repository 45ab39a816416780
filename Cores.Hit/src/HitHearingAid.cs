namespace Cores.Hit
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.Interfaces.Core.Hit;
    using Common.Interfaces.Enums;

    /// <summary>
    /// The hearing aid under test, as the HIT tests need it: its circuit and the frequencies of the
    /// high-frequency average (HFA) and of the AGC tests.
    /// </summary>
    public class HitHearingAid : IHitHearingAid
    {
        /// <summary>
        /// The HFA frequencies the standards give; an aid averaged at others is a special purpose (SPA) aid.
        /// </summary>
        public static readonly int[] StandardHfaFrequencies = { 1000, 1600, 2500 };

        public HiCircuitType CircuitType { get; set; }

        public IEnumerable<int> HfaFrequencies { get; set; } = StandardHfaFrequencies;

        public IEnumerable<int> AgcFrequencies { get; set; }

        /// <summary>
        /// True when the aid is averaged at other frequencies than the standard HFA ones.
        /// </summary>
        public bool IsSpecial => HfaFrequencies != null && !HfaFrequencies.SequenceEqual(StandardHfaFrequencies);
    }
}
