/*
 * Simulated HIT calibration that is valid for either ear and does not support serials. It starts
 * with an empty coupler calibration and single-point tone and level sweeps built from (1000, 0)
 * and (50, 0). Save returns null without storing anything.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.RemHit;

namespace Hardware.SimulatedHardware
{
  public class SimulatedHitCalibrations : BaseRemHitCalibration, IHitCalibration
  {
    public SimulatedHitCalibrations() : base(0, 0)
    {
      CouplerCalibration = new GainPoint[0];
      ToneSweepCalibration = new[] { new GainPoint(1000, 0) };
      LevelSweepCalibration = new[] { new GainPoint(50, 0) };
    }

    public override bool IsValid(Earside earside) => true;

    public override bool SupportSerial => false;

    public GainPoint[] CouplerCalibration { get; set; }
    public GainPoint[] ToneSweepCalibration { get; set; }
    public GainPoint[] LevelSweepCalibration { get; set; }
    public IEqualization SpeakerEqualization { get; set; }

    public override bool? Save(Earside earside)
    {
      return null;
    }
  }
}
