using System;
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Cores.Hit;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.HitModule.Views.Common;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// Machine calibration of the test box microphones with a sound calibrator: while the dialog is
    /// open the core measures freely and shows the level of the chosen microphone (the reference
    /// microphone, or the coupler microphone at 125 Hz); Calibrate moves its calibration value so
    /// it reads the calibrator's level, and saves it. The values are kept as the entry dialog keeps
    /// them.
    /// </summary>
    public class HitMicCalibrationViewModel : BaseDialogViewModel
    {
        private readonly IHitCore m_hitCore;
        private readonly IHitCalibration m_calibration;
        private RemHitCalibrationType m_micType = RemHitCalibrationType.NormalFq;
        private double m_calibratorLevel = 94.0;
        private double m_referenceRms = double.NaN;
        private double m_couplerRms = double.NaN;

        public HitMicCalibrationViewModel(IHitCore hitCore, IHitCalibration calibration)
        {
            m_hitCore = hitCore;
            m_calibration = calibration;
            m_title = Resources.Microphone_Calibration;
            CalibrateCommand = new ManualCommand(Calibrate, () => m_calibration != null && !double.IsNaN(MeasuredLevel));
        }

        public IList<RemHitCalibrationType> MicTypes { get; } = new[] { RemHitCalibrationType.NormalFq, RemHitCalibrationType.Coupler125Hz };

        public RemHitCalibrationType MicType
        {
            get => m_micType;
            set
            {
                if (SetProperty(value, ref m_micType))
                    OnLevelsChanged();
            }
        }

        /// <summary>The level the calibrator plays, dB SPL.</summary>
        public double CalibratorLevel
        {
            get => m_calibratorLevel;
            set => SetProperty(value, ref m_calibratorLevel);
        }

        /// <summary>What the chosen microphone reads now; NaN until measured.</summary>
        public double MeasuredLevel => m_micType == RemHitCalibrationType.Coupler125Hz ? m_couplerRms : m_referenceRms;

        public double CalibrationValue => m_calibration?.GetCalValue(Earside.Monaural, m_micType) ?? 0;

        public ManualCommand CalibrateCommand { get; }

        protected override void Activate()
        {
            base.Activate();
            m_hitCore.ProcessRms = true;
            m_hitCore.OnRms += OnRms;
            try
            {
                m_hitCore.Start(false);
            }
            catch (Exception e)
            {
                SuiteProps.WarningMessageBox(e.Message);
            }
        }

        protected override void Deactivate()
        {
            m_hitCore.OnRms -= OnRms;
            if (m_hitCore.IsRunning)
                m_hitCore.Stop();
            m_hitCore.ProcessRms = null;
            base.Deactivate();
        }

        private void OnRms(Earside earside, double referenceRms, double probeRms)
        {
            m_referenceRms = referenceRms;
            m_couplerRms = probeRms;
            OnLevelsChanged();
        }

        /// <summary>
        /// The reading already includes the present calibration value, so the value moves by the
        /// difference between the calibrator's level and the reading.
        /// </summary>
        private void Calibrate()
        {
            var value = CalibrationValue + m_calibratorLevel - MeasuredLevel;
            if (!m_calibration.SetCalValue(Earside.Monaural, m_micType, value))
                return;
            m_calibration.SetCalibrationTime(Earside.Monaural, m_micType, DateTime.Now);
            m_calibration.Save(Earside.Right);
            m_hitCore.Reset(true);
            OnLevelsChanged();
        }

        private void OnLevelsChanged()
        {
            OnPropertyChanged(nameof(MeasuredLevel));
            OnPropertyChanged(nameof(CalibrationValue));
            CalibrateCommand.Update();
        }

        protected override FrameworkElement GenerateView() => new HitMicCalibrationView(this);
    }
}
