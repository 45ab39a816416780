/*
 * Holds the calibration of one speaker side in three properties that raise change notifications
 * through SetProperty, and makes copies of it with Clone.
 */
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Calibration of one speaker side: the equalizer points, the gain before them, and the gain
    /// measured after calibration.
    /// </summary>
    public class SpeakerCalibrationData : PropertyChangeHelper, ISpeakerCalibrationData
    {
        private EqPoint[] m_calibrationPoints;
        private GainPoint[] m_resultPoints;
        private double m_inputGain;

        public EqPoint[] CalibrationPoints { get => m_calibrationPoints; set => SetProperty(value, ref m_calibrationPoints); }

        public GainPoint[] ResultPoints { get => m_resultPoints; set => SetProperty(value, ref m_resultPoints); }

        public double InputGain { get => m_inputGain; set => SetProperty(value, ref m_inputGain); }

        /// <summary>
        /// Each calibration point is cloned on its own, while the result array is copied with
        /// Array.Clone, which is a shallow copy of the array. A null array stays null in the copy.
        /// </summary>
        public object Clone()
        {
            return new SpeakerCalibrationData
            {
                CalibrationPoints = m_calibrationPoints?.Select(p => (EqPoint)p.Clone()).ToArray(),
                ResultPoints = (GainPoint[])m_resultPoints?.Clone(),
                InputGain = m_inputGain
            };
        }
    }
}
