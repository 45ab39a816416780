/*
 * Holds one output's equalization settings as change-notifying properties; the gains and point
 * curve can be given at construction, and Clone copies every setting into a new instance.
 */
using System.Linq;
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.Common
{
    /// <summary>
    /// Output equalization: a point curve (or biquad stages) between an input and an output gain,
    /// with an optional compressor.
    /// </summary>
    public class Equalization : PropertyChangeHelper, IEqualization
    {
        private EqPoint[] m_equalizationPoints;
        private BiquadPoint[] m_biquadPoints;
        private double m_inputGain;
        private double m_outputGain;
        private CompressorData m_compressorData;

        public Equalization()
        {
        }

        /// <summary>
        /// Fields are set directly, so no change is signalled while constructing; biquad points and
        /// the compressor stay null.
        /// </summary>
        public Equalization(EqPoint[] equalizationPoints, double inputGain = 0.0, double outputGain = 0.0)
        {
            m_equalizationPoints = equalizationPoints;
            m_inputGain = inputGain;
            m_outputGain = outputGain;
        }

        public EqPoint[] EqualizationPoints { get => m_equalizationPoints; set => SetProperty(value, ref m_equalizationPoints); }

        public BiquadPoint[] BiquadPoints { get => m_biquadPoints; set => SetProperty(value, ref m_biquadPoints); }

        public double InputGain { get => m_inputGain; set => SetProperty(value, ref m_inputGain); }

        public double OutputGain { get => m_outputGain; set => SetProperty(value, ref m_outputGain); }

        public CompressorData CompressorData { get => m_compressorData; set => SetProperty(value, ref m_compressorData); }

        /// <summary>
        /// A copy whose points can be edited without touching this equalization.
        /// </summary>
        public object Clone()
        {
            // Each array is rebuilt from its points' own Clone, so the copy holds new point
            // objects in a new array; a null array stays null.
            return new Equalization(m_equalizationPoints?.Select(p => (EqPoint)p.Clone()).ToArray(), m_inputGain, m_outputGain)
            {
                // Biquad points and compressor go through the new instance's setters; the
                // compressor is rebuilt from its five values rather than shared, and a null one
                // stays null.
                BiquadPoints = m_biquadPoints?.Select(p => (BiquadPoint)p.Clone()).ToArray(),
                CompressorData = m_compressorData == null ? null : new CompressorData
                {
                    AttackTime = m_compressorData.AttackTime,
                    ReleaseTime = m_compressorData.ReleaseTime,
                    Ratio = m_compressorData.Ratio,
                    Threshold = m_compressorData.Threshold,
                    Gain = m_compressorData.Gain
                }
            };
        }
    }
}
