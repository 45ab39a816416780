using Common.Interfaces.Core.RemHit;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Open fit measurement: the reference microphone also picks up the sound an open fitting lets
    /// out, so the signal level is found once by regulation (the calibration) and then played as
    /// stored, with the regulator only measuring.
    /// </summary>
    public class OpenFitControl : PropertyChangeHelper, IOpenFitControl
    {
        private bool m_isActive;
        private bool m_recalibrate;
        private bool m_isCalibrating;
        private double? m_signalLevel;

        public ILevelRegulator LevelRegulator { private get; set; }

        public ITestSignal TestSignal { private get; set; }

        public bool IsActive { get => m_isActive; set => SetProperty(value, ref m_isActive); }

        public bool Recalibrate { get => m_recalibrate; set => SetProperty(value, ref m_recalibrate); }

        public bool IsCalibrating => m_isActive && (!IsCalibrated || m_recalibrate) && TestSignal?.IsPlaying == true;

        public bool IsCalibrated => m_signalLevel.HasValue;

        /// <summary>
        /// The stored signal level [dB] of the test signal.
        /// </summary>
        public double? SignalLevel => m_signalLevel;

        /// <summary>
        /// Plays the stored level; false when nothing is stored.
        /// </summary>
        public bool SetLevel()
        {
            if (!m_signalLevel.HasValue || TestSignal == null)
                return false;
            TestSignal.Level = m_signalLevel.Value;
            return true;
        }

        public void ClearCalibration()
        {
            m_signalLevel = null;
            OnPropertyChanged(nameof(IsCalibrated));
        }

        public void ClearAll()
        {
            ClearCalibration();
            Recalibrate = false;
            IsActive = false;
        }

        /// <summary>
        /// The core reports a reached level: while calibrating, the signal level is stored.
        /// </summary>
        internal void OnLevelReached()
        {
            if (!IsCalibrating || LevelRegulator?.Mode != LevelRegulatorMode.Regulate)
                return;
            m_signalLevel = TestSignal.Level;
            Recalibrate = false;
            OnPropertyChanged(nameof(IsCalibrated));
        }
    }
}
