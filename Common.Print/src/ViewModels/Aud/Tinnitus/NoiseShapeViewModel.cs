/*
 * Immutable snapshot of one tinnitus level at a point, used to draw its noise shape. It copies the
 * ear levels the level provides and turns the lower and upper noise bandwidths into a pair of
 * values via CommonCalc.BandwidthToFrequency.
 */
using Common.Data.Tinnitus;
using Common.Interfaces.Core.Aud;
using Seldavex.MvvmTools.Math;

namespace Common.Print.ViewModels.Aud.Tinnitus
{
    /// <summary>
    /// NoiseShapeViewModel
    /// Display the noise spectral shape for a tinnitus level
    /// </summary>
    public readonly struct NoiseShapeViewModel
    {
        private readonly TinnitusPoint m_point;
        private readonly TinnitusLevel m_level;
        private readonly double? m_leftLevel;
        private readonly double? m_rightLevel;
        private readonly double? m_monouralLevel;

        private readonly double m_bandLo;
        private readonly double m_bandWidth;

        public NoiseShapeViewModel(TinnitusPoint point, TinnitusLevel level)
        {
            // A readonly struct's constructor must assign every field, so the levels start as
            // null. Only the ones matching the binaural flag are then filled in.
            m_leftLevel = null;
            m_rightLevel = null;
            m_monouralLevel = null;
            m_point = point;
            m_level = level;
            if (level.IsBinaural)
            {
                m_leftLevel = level.LeftLevel;
                m_rightLevel = level.RightLevel;
            }
            else
            {
                m_monouralLevel = level.MonouralLevel;
            }

            // convert to frequency that should fit on an ideogram
            double frequency = point.Frequency;
            (double bandLo, double bandWidth) = CommonCalc.BandwidthToFrequency(frequency, (level?.NoiseShapeLo?.Bandwidth ?? 0, level?.NoiseShapeHi?.Bandwidth ?? 0));

            m_bandLo = bandLo;
            m_bandWidth = bandWidth;
        }

        public bool IsBroadband => Level?.SignalType == ITinnitusSignal.SignalShapeType.Broadband;

        public TinnitusPoint Point => m_point;
        public TinnitusLevel Level => m_level;

        public double? LeftLevel => m_leftLevel;
        public double? RightLevel => m_rightLevel;

        public double? MonouralLevel => m_monouralLevel;

        /// <summary>
        /// FrequencyLo and FrequencyHi return the two values from BandwidthToFrequency, in that
        /// order.
        /// </summary>
        public double FrequencyLo => m_bandLo;
        public double FrequencyHi => m_bandWidth;

        /// <summary>
        /// A slope is 0 when the level or the noise shape on that side is missing.
        /// </summary>
        public double SlopeLo => Level?.NoiseShapeLo?.Slope ?? 0;
        public double SlopeHi => Level?.NoiseShapeHi?.Slope ?? 0;
        
    }

}
