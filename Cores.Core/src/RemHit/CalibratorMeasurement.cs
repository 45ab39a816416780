using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Puts the probe response calibration on the FFT blocks of one channel: in RecThresAriCon
    /// mode each probe band is corrected by the calibration gain at its frequency (interpolated
    /// between calibration points); in Generate mode the blocks pass raw, since the calibration is
    /// being measured from them.
    /// </summary>
    public class CalibratorMeasurement : IMeasurement
    {
        public enum CalibratorMode
        {
            RecThresAriCon,
            Generate
        }

        private IMeasurement m_source;

        public CalibratorMeasurement(IMeasurement source)
        {
            Source = source;
        }

        public event NewMeasurementDataDelegate NewDataAvailable;

        public CalibratorMode Mode { get; set; }

        /// <summary>
        /// Probe response [dB per frequency] that is taken off the probe bands; null leaves them.
        /// </summary>
        public GainPoint[] Calibration { get; set; }

        public IMeasurement Source
        {
            get => m_source;
            set
            {
                if (m_source != null)
                    m_source.NewDataAvailable -= OnNewData;
                m_source = value;
                if (m_source != null)
                    m_source.NewDataAvailable += OnNewData;
            }
        }

        public ProbePoint[] Process(ProbePoint[] points)
        {
            var calibration = Calibration;
            if (Mode == CalibratorMode.Generate || calibration == null || calibration.Length == 0 || points == null)
                return points;
            var sorted = calibration.OrderBy(c => c.Frequency).ToArray();
            return points.Select(p => new ProbePoint(p.Frequency, p.Input, p.Output - GetGain(sorted, p.Frequency))).ToArray();
        }

        /// <summary>
        /// Gain at a frequency, linear on a log frequency axis between the neighbouring points and
        /// held flat beyond the ends.
        /// </summary>
        public static double GetGain(GainPoint[] sorted, int frequency)
        {
            if (frequency <= sorted[0].Frequency)
                return sorted[0].Gain;
            for (int i = 1; i < sorted.Length; i++)
            {
                if (frequency <= sorted[i].Frequency)
                {
                    var a = sorted[i - 1];
                    var b = sorted[i];
                    var t = System.Math.Log((double)frequency / a.Frequency) / System.Math.Log((double)b.Frequency / a.Frequency);
                    return a.Gain + t * (b.Gain - a.Gain);
                }
            }
            return sorted[sorted.Length - 1].Gain;
        }

        private void OnNewData(Earside earside, ProbePoint[] points)
        {
            NewDataAvailable?.Invoke(earside, Process(points));
        }
    }
}
