/*
 * While the dialog is active, the REM core runs freely with RMS processing on. Each OnRms callback
 * stores both microphones' readings for its ear in two two-slot arrays. The chosen Earside and
 * MicType pick which slot MeasuredLevel shows. Changing either choice, or a new reading for the
 * shown ear, re-raises the level properties and re-checks CalibrateCommand. Deactivate undoes
 * Activate's steps in turn: it unsubscribes, stops the core if it runs, and clears ProcessRms.
 */
using System.Windows;
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Machine calibration of the REM microphones with a sound calibrator: while the dialog is open
    /// the core measures freely and shows the level of the chosen microphone; Calibrate moves that
    /// microphone's calibration value so it reads the calibrator's level, and saves it.
    /// </summary>
    public class RemMicCalibrationViewModel : BaseDialogViewModel
    {
        private readonly IRemCore m_remCore;
        private readonly IRemHitCalibration m_calibration;
        private Earside m_earside = Earside.Left;
        private RemHitCalibrationType m_micType = RemHitCalibrationType.Reference;
        private double m_calibratorLevel = 94.0;
        /// <summary>
        /// Slots are chosen by Earside.Index(); NaN marks an ear not yet measured, and it keeps
        /// CalibrateCommand disabled for that ear.
        /// </summary>
        private readonly double[] m_referenceRms = { double.NaN, double.NaN };
        private readonly double[] m_probeRms = { double.NaN, double.NaN };

        public RemMicCalibrationViewModel(IRemCore remCore, IRemHitCalibration calibration)
        {
            m_remCore = remCore;
            m_calibration = calibration;
            m_title = Resources.Microphone_Calibration;
            // Calibrate needs a calibration object and a real reading for the chosen ear and
            // microphone.
            CalibrateCommand = new ManualCommand(Calibrate, () => m_calibration != null && !double.IsNaN(MeasuredLevel));
        }

        public IList<Earside> Earsides { get; } = new[] { Earside.Left, Earside.Right };

        public IList<RemHitCalibrationType> MicTypes { get; } = new[] { RemHitCalibrationType.Reference, RemHitCalibrationType.Probe };

        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (SetProperty(value, ref m_earside))
                    OnLevelsChanged();
            }
        }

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
        public double MeasuredLevel => m_micType == RemHitCalibrationType.Probe ? m_probeRms[m_earside.Index()] : m_referenceRms[m_earside.Index()];

        /// <summary>
        /// Shows 0 when there is no calibration object.
        /// </summary>
        public double CalibrationValue => m_calibration?.GetCalValue(m_earside, m_micType) ?? 0;

        public ManualCommand CalibrateCommand { get; }

        protected override void Activate()
        {
            base.Activate();
            m_remCore.ProcessRms = true;
            m_remCore.OnRms += OnRms;
            try
            {
                // A start failure only shows a warning; the readings stay NaN, so Calibrate stays
                // disabled.
                m_remCore.Start(false, Earside.Both);
            }
            catch (Exception e)
            {
                SuiteProps.WarningMessageBox(e.Message);
            }
        }

        protected override void Deactivate()
        {
            m_remCore.OnRms -= OnRms;
            if (m_remCore.IsRunning)
                m_remCore.Stop();
            m_remCore.ProcessRms = null;
            base.Deactivate();
        }

        private void OnRms(Earside earside, double referenceRms, double probeRms)
        {
            // Readings for a combined side are dropped, since the arrays have one slot per single
            // ear.
            if (!earside.IsSingleSide())
                return;
            m_referenceRms[earside.Index()] = referenceRms;
            m_probeRms[earside.Index()] = probeRms;
            // Readings for the other ear are stored without notice and appear once that ear is
            // chosen.
            if (earside == m_earside)
                OnLevelsChanged();
        }

        /// <summary>
        /// The reading already includes the present calibration value, so the value moves by the
        /// difference between the calibrator's level and the reading.
        /// </summary>
        private void Calibrate()
        {
            // For example, with value 2.0, calibrator level 94.0 and reading 93.2, the new value
            // is 2.0 + 94.0 - 93.2 = 2.8, which raises the reading by 0.8 to 94.0.
            var value = CalibrationValue + m_calibratorLevel - MeasuredLevel;
            // If the calibration rejects the value, nothing is timestamped, saved or reset.
            if (!m_calibration.SetCalValue(m_earside, m_micType, value))
                return;
            m_calibration.SetCalibrationTime(m_earside, m_micType, DateTime.Now);
            m_calibration.Save(m_earside);
            m_remCore.Reset(true);
            OnLevelsChanged();
        }

        private void OnLevelsChanged()
        {
            OnPropertyChanged(nameof(MeasuredLevel));
            OnPropertyChanged(nameof(CalibrationValue));
            CalibrateCommand.Update();
        }

        protected override FrameworkElement GenerateView() => new RemMicCalibrationView(this);
    }
}
