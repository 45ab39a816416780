/*
 * Combines the two inherited calibration and offset contracts with settable GainPoint arrays for
 * coupler, tone-sweep and level-sweep calibration, plus a speaker equalization.
 */
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Hardware
{
    public interface IHitCalibration : IRemHitCalibration, IRemHitHardwareOffsets
    {
        GainPoint[] CouplerCalibration { get; set; }
        GainPoint[] ToneSweepCalibration { get; set; }
        GainPoint[] LevelSweepCalibration { get; set; }
        IEqualization SpeakerEqualization { get; set; }
    }
}
