using System;
using System.ComponentModel;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Cores.Core.RemHit;
using Cores.Core.RemHit.SpeakerCalibrator;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Dialog that measures a free-field speaker through the core's reference microphone at
    /// ProbeSide and keeps the result in the current speaker calibration, on the probe side's slot.
    /// Save stores it; derived dialogs decide where.
    /// </summary>
    public abstract class BaseSpeakerCalibrationViewModel : BaseDialogViewModel
    {
        protected readonly IRemHitCore m_remCore;
        protected readonly SpeakerCalibrator m_calibrator;
        protected OutputType m_outputType;
        protected ISpeakerCalibration m_currentSpeakerCalibration;
        protected bool m_suppressCurrentSpeakerCalibrationUpdate;
        private Earside m_probeSide = Earside.Left;

        protected BaseSpeakerCalibrationViewModel(IRemHitCore remCore, CalibratorMode mode, int minFrequency, int maxFrequency, double measurementTime)
        {
            m_remCore = remCore;
            m_calibrator = new SpeakerCalibrator(remCore, mode)
            {
                MinFrequency = minFrequency,
                MaxFrequency = maxFrequency,
                MeasurementTime = measurementTime
            };
            m_calibrator.PropertyChanged += OnCalibratorPropertyChanged;

            m_title = Resources.Speaker_Calibration;
            StartCommand = new ManualCommand(Start, () => !m_calibrator.IsRunning && m_remCore.CanStart);
            StopCommand = new ManualCommand(() => Stop(false), () => m_calibrator.IsRunning);
            m_buttons.Clear();
            m_buttons.Add(new DialogButton(ButtonType.Save, () => !m_calibrator.IsRunning && m_calibrator.Result != null));
            m_buttons.Add(new DialogButton(ButtonType.Close));
        }

        public IRemHitCore RemHitCore => m_remCore;

        public virtual OutputType OutputType
        {
            get => m_outputType;
            set
            {
                if (SetProperty(value, ref m_outputType))
                    m_calibrator.OutputType = m_outputType;
            }
        }

        public virtual ISpeakerCalibration CurrentSpeakerCalibration
        {
            get => m_currentSpeakerCalibration;
            set => SetProperty(value, ref m_currentSpeakerCalibration);
        }

        /// <summary>The ear whose reference microphone measures the speaker.</summary>
        public Earside ProbeSide
        {
            get => m_probeSide;
            set => SetProperty(value.IsSingleSide() ? value : Earside.Left, ref m_probeSide);
        }

        public ISpeakerCalibrationData Result => m_calibrator.Result;

        public bool IsRunning => m_calibrator.IsRunning;

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        protected override void Activate()
        {
            base.Activate();
            m_remCore.PropertyChanged += OnRemCorePropertyChanged;
        }

        protected override void Deactivate()
        {
            Stop(false);
            m_remCore.PropertyChanged -= OnRemCorePropertyChanged;
            base.Deactivate();
        }

        protected virtual void Start()
        {
            try
            {
                m_calibrator.Start(m_probeSide);
            }
            catch (Exception e)
            {
                SuiteProps.WarningMessageBox(e.Message);
            }
        }

        /// <summary>
        /// Ends a measurement; with save, a result at hand is kept and saved.
        /// </summary>
        protected void Stop(bool save)
        {
            m_calibrator.Stop();
            if (save && m_calibrator.Result != null)
                Save();
        }

        /// <summary>
        /// Keeps the result: a finished measurement is already in the current calibration, so only
        /// when there is none is one made for it.
        /// </summary>
        protected virtual void Save()
        {
            if (m_currentSpeakerCalibration == null)
                CreateSpeakerCalibration(Resources.GenericSpeakerName);
        }

        /// <summary>
        /// A new calibration for the output type holding the last result; it becomes the current
        /// calibration.
        /// </summary>
        protected ISpeakerCalibration CreateSpeakerCalibration(string name)
        {
            var calibration = new SpeakerCalibration { Name = name, OutputType = m_outputType };
            StoreResult(calibration);
            CurrentSpeakerCalibration = calibration;
            return calibration;
        }

        private void StoreResult(ISpeakerCalibration calibration)
        {
            var result = m_calibrator.Result;
            if (result == null)
                return;
            if (m_probeSide == Earside.Right)
                calibration.RightCalibration = result;
            else
                calibration.LeftCalibration = result;
        }

        protected override bool OnOK()
        {
            if (m_resultButton == ButtonType.Save)
            {
                Save();
                return false;
            }
            return true;
        }

        private void OnCalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A finished measurement goes into the current calibration at once.
            if (args.PropertyName == nameof(SpeakerCalibrator.Result) && m_currentSpeakerCalibration != null)
                StoreResult(m_currentSpeakerCalibration);
            OnPropertyChanged(args.PropertyName);
            StartCommand.Update();
            StopCommand.Update();
        }

        private void OnRemCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IRemHitCore.CanStart))
                StartCommand.Update();
        }
    }
}
