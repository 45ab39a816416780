using System;
using Newtonsoft.Json;
using Common.Interfaces.JsonConverters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// A <see cref="GainPoint"/> contains a frequency and a measured gain value in dB. 
    /// </summary>
    public struct GainPoint : IProbePoint
    {
        private int m_frequency;
        private double m_gain;

        /// <summary>
        /// Creates a <see cref="GainPoint"/> instance.
        /// </summary>
        public GainPoint(int frequency, double gain = 0.0)
        {
            m_frequency = frequency;
            m_gain = gain;
        }
        /// <summary>
        /// Creates a <see cref="GainPoint"/> instance from another gain point fro copying.
        /// </summary>
        public GainPoint(ref GainPoint p)
        {
            m_frequency = p.Frequency;
            m_gain = p.Gain;
        }
        /// <summary>
        /// Keeps the gain from p but takes the new frequency.
        /// </summary>
        public GainPoint(int frequency, ref GainPoint p)
        {
            m_frequency = frequency;
            m_gain = p.Gain;
        }
        /// <summary>
        /// Takes the probe point's computed gain, output minus input.
        /// </summary>
        public GainPoint(ref ProbePoint p)
        {
            m_frequency = p.Frequency;
            m_gain = p.Gain;
        }
        public GainPoint(int frequency, ref ProbePoint p)
        {
            m_frequency = frequency;
            m_gain = p.Gain;
        }

        /// <summary>
        /// Gets and sets the frequency.
        /// </summary>
        public int Frequency { get => m_frequency;
            set => m_frequency = value; }

        /// <summary>
        /// Gets and sets the gain
        /// </summary>
        [JsonConverter(typeof(NumberPrecisionConverter), 2)]
        public double Gain { get => m_gain;
            set => m_gain = value; }

        [JsonIgnore]
        [CloneIgnore]
        public double Level { get => Gain; set => Gain = value; }

        /// <summary>
        /// A zero frequency marks an unset point, including default(GainPoint).
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty => Frequency == 0;

        /// <summary>
        /// Returns p by reference so calls can be chained on the target.
        /// </summary>
        public ref GainPoint CopyTo(ref GainPoint p)
        {
            p.Frequency = this.Frequency;
            p.Gain = this.Gain;
            return ref p;
        }
        public override string ToString()
        {
            // The sign is written apart so a value that rounds to zero keeps its minus, e.g. -0.04
            // shows as "-0.0".
            return $"{Frequency}:{(Gain < 0 ? "-" : string.Empty)}{Math.Abs(Gain):F1}";
        }
    }
}
