/*
 * Extends the base test signal with speaker equalization, applied only to non-tone signals, and
 * with a switchable output compressor. Changing SignalType or the speaker calibration reevaluates
 * the equalization within a SuspendUpdate scope on the output control. IsCompressorActive sends
 * compressor settings only when its state flips.
 */
namespace Cores.Hit
{
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Core.RemHit;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Hardware;
    using Common.Interfaces.Playlists;
    using Cores.Core.Common;
    using Cores.Core.RemHit;

    #region Namespace


    #endregion
    
    /// <summary>
    /// Represents the test signal for this HIT core.
    /// </summary>
    /// <seealso cref="Common.Interfaces.Core.RemHit.ITestSignal" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    /// <seealso cref="Common.Interfaces.Core.Common.ISuspendUpdate" />
    internal class HitTestSignal : TestSignal
    {
        #region Constants and Fields

        /// <summary>
        /// Last compressor state sent, so repeated sets with the same value send nothing.
        /// </summary>
        private bool m_isCompressing;

        #endregion

        public HitTestSignal(RemHitCore remHitCore, IHardware hardware = null, IPlaylistManager playlistManager = null) : base(remHitCore, hardware, playlistManager)
        {
        }

        #region Overrides of TestSignal

        /// <inheritdoc />
        public override SignalType SignalType
        {
            get => base.SignalType;
            set
            {
                if (base.SignalType == value)
                {
                    return;
                }

                base.SignalType = value;
                // This runs after the base update, so the IsTone check sees the new type.
                UpdateSpeakerCalibration();
            }
        }

        /// <inheritdoc />
        public override OutputType OutputType
        {
            get => base.OutputType;
            set => base.OutputType = value;
        }

        /// <inheritdoc />
        public override double Level
        {
            set => base.Level = value;
        }

        public bool IsCompressorActive
        {
            set
            {
                if (value == m_isCompressing)
                {
                    return;
                }

                m_isCompressing = value;
                if (m_isCompressing)
                {
                    m_outputControl?.SetCompressor(-10, null, 0.9, 5, 40);
                }
                else
                {
                    // Passing null for every parameter switches the compressor off.
                    m_outputControl?.SetCompressor(null, null, null, null, null);
                }
            }
        }

        private void UpdateSpeakerCalibration()
        {
            // The using block disposes the SuspendUpdate even on the early return below.
            using (new SuspendUpdate(m_outputControl))
            {
                if ((m_speakerCalibration?.LeftCalibration != null) && !SignalType.IsTone())
                {
                    // Built from the left calibration points, with the input gain and its
                    // negation, and applied to output 0 for both ears.
                    var equalization = new Equalization(m_speakerCalibration.LeftCalibration?.CalibrationPoints, m_speakerCalibration.LeftCalibration.InputGain, -m_speakerCalibration.LeftCalibration.InputGain);
                    m_outputControl?.SetOutputEqualization(0, equalization, Earside.Both);
                    return;
                }

                // Tone signals, or a missing left calibration, remove the equalization.
                m_outputControl?.SetOutputEqualization(0, null, Earside.Both);
            }
        }

        /// <inheritdoc />
        public override bool SetSpeakerCalibration(ISpeakerCalibration calibration)
        {
            // Compares references; the same instance returns false and leaves the output
            // unchanged.
            if (calibration == m_speakerCalibration)
            {
                return false;
            }

            m_speakerCalibration = calibration;
            UpdateSpeakerCalibration();
            return true;
        }

        #endregion
    }
}
