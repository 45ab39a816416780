using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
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
    /// Tube calibration dialog: runs the core's probe response calibrator for an ear or both and
    /// shows the measured probe tube responses.
    /// </summary>
    public class ProbeResponseCalibrationViewModel : BaseDialogViewModel
    {
        private readonly IRemCore m_remCore;

        public ProbeResponseCalibrationViewModel(IRemCore remCore, IRemHitCalibration remCalibration)
        {
            m_remCore = remCore;
            RemCalibration = remCalibration;
            m_title = Resources.Tube_Calibration;
            Calibrator.PropertyChanged += OnCalibratorPropertyChanged;
            StartCommand = new GenericManualCommand<Earside>(Start, _ => !IsCalibrating && m_remCore.CanStart);
            StopCommand = new ManualCommand(Calibrator.Stop, () => IsCalibrating);
        }

        public IProbeResponseCalibrator Calibrator => m_remCore.ProbeResponseCalibrator;

        /// <summary>The microphone calibration of the device, whose serials the view shows.</summary>
        public IRemHitCalibration RemCalibration { get; }

        public bool IsCalibrating => Calibrator.State == TubeCalibratorState.Calibrating;

        public GenericManualCommand<Earside> StartCommand { get; }

        public ManualCommand StopCommand { get; }

        protected override void Activate()
        {
            base.Activate();
            Calibrator.Activate();
        }

        protected override void Deactivate()
        {
            Calibrator.Deactivate();
            base.Deactivate();
        }

        private void Start(Earside earside)
        {
            if (!Calibrator.Start(out var exception, earside))
                SuiteProps.WarningMessageBox(exception?.Message ?? Resources.CalibrationFailed);
        }

        private void OnCalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IProbeResponseCalibrator.State))
            {
                OnPropertyChanged(nameof(IsCalibrating));
                StartCommand.Update();
                StopCommand.Update();
            }
        }

        protected override FrameworkElement GenerateView() => new TubeCalibrationView(this);
    }
}
