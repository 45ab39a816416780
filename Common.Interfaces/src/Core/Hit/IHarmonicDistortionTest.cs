/*
 * Harmonic distortion test: set frequencies and HarmonicNumber, run it, then read results that
 * each give a frequency, level, Thd value and probe points.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IHarmonicDistortionResult
    {
        int Frequency { get; }
        double Level { get; }
        double Thd { get; }
        IList<ProbePoint> Points { get; }
    }

    public interface IHarmonicDistortionTest : IHitTest, INotifyPropertyChanged
    {
        IList<int> Frequencies { get; set; }
        int HarmonicNumber { get; set; }
        IList<IHarmonicDistortionResult> ResultThd { get; }
    }
}
