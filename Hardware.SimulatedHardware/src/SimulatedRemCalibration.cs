/*
 * Simulated REM calibration, valid for either ear, whose gain lists are never assigned and so stay
 * null. Save returns null without storing anything.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.Core.RemHit;
using System.Collections.Generic;

namespace Hardware.SimulatedHardware
{
  public class SimulatedRemCalibration : BaseRemHitCalibration, IRemCalibration
  {
    public override bool IsValid(Earside earside) => true;

    public IList<double> RefGains { get; }
    public IList<double> ProbeGains { get; }
    public SimulatedRemCalibration() : base(0, 0)
    {
    }

    public override bool? Save(Earside earside)
    {
      return null;
    }
  }
}
