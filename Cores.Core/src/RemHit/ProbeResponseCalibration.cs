using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Frequency response of a probe tube (or coupler) of one side, as gain per frequency, and
    /// when it was measured.
    /// </summary>
    public class ProbeResponseCalibration : IProbeResponseCalibration
    {
        public ProbeResponseCalibration(DateTime time, Earside earside, GainPoint[] points)
        {
            Time = time;
            Earside = earside;
            Points = points;
        }

        public DateTime Time { get; set; }

        public Earside Earside { get; set; }

        public GainPoint[] Points { get; set; }

        public object Clone()
        {
            return new ProbeResponseCalibration(Time, Earside, (GainPoint[])Points?.Clone());
        }
    }
}
