using System;

namespace Common.Interfaces.Core.RemHit
{
    /// <summary>
    /// Flags; fixed and auto modes use separate bits, so they can be combined.
    /// </summary>
    [Flags]
    public enum GainControlMode
    {
        /// <summary>
        /// Zero means no mode chosen.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Bit 0x1.
        /// </summary>
        FixedLow = 0x1,
        /// <summary>
        /// Bit 0x2.
        /// </summary>
        FixedHigh = 0x2,
        /// <summary>
        /// Both fixed bits, 0x3.
        /// </summary>
        Fixed = (FixedLow|FixedHigh),
        /// <summary>
        /// Bit 0x10.
        /// </summary>
        AutoDecrease = 0x10,
        /// <summary>
        /// Bit 0x20.
        /// </summary>
        AutoIncrease = 0x20,
        /// <summary>
        /// Both auto bits, 0x30.
        /// </summary>
        Auto = (AutoDecrease | AutoIncrease),

        /// <summary>
        /// Separate high bit, added to a mode to allow raising into high gain.
        /// </summary>
        AllowAutoIncreaseHighGain = 0x1000,

        /// <summary>
        /// Separate high bit: the device controls the probe gain itself, so no automatic decrease.
        /// </summary>
        InternalProbeGainControl = 0x2000,
        ProbeLevel = 0x4,
        Free = 0x8,
        All = Fixed | Auto | ProbeLevel | AllowAutoIncreaseHighGain
    }
}
