/*
 * Binds a dialog's Start and Stop commands to the calibrator that the REM core exposes. The
 * calibrator runs only between this dialog's Activate and Deactivate. Its State changes are passed
 * on as IsCalibrating and re-evaluate both commands, so the buttons follow the calibrator's
 * reported state rather than the dialog's own calls.
 */
using System.ComponentModel;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Dialog over the core's probe response calibrator (probe tubes, or the coupler): Start runs it
    /// on both ears (a single probe measures one), Stop cancels it. The calibrator is active while
    /// the dialog is shown.
    /// </summary>
    public class BaseProbeResponseCalibrationViewModel : BaseDialogViewModel
    {
        protected readonly IRemHitCore m_remCore;

        public BaseProbeResponseCalibrationViewModel(IRemHitCore remCore, IRemHitCalibration calibration)
        {
            m_remCore = remCore;
            RemCalibration = calibration;
            m_title = Resources.Tube_Calibration;
            Calibrator.PropertyChanged += OnCalibratorPropertyChanged;
            // Start also needs the core's CanStart. The command's enabled state is refreshed
            // through UpdateCommands, which runs on each change of the calibrator's State.
            StartCommand = new ManualCommand(Start, () => !IsCalibrating && m_remCore.CanStart);
            // Stop goes straight to the calibrator; once its State leaves Calibrating, the handler
            // below re-enables Start.
            StopCommand = new ManualCommand(Calibrator.Stop, () => IsCalibrating);
        }

        public IProbeResponseCalibrator Calibrator => m_remCore.ProbeResponseCalibrator;

        /// <summary>The microphone calibration of the device.</summary>
        public IRemHitCalibration RemCalibration { get; }

        public bool IsCalibrating => Calibrator.State == TubeCalibratorState.Calibrating;

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        protected override void Activate()
        {
            base.Activate();
            Calibrator.Activate();
        }

        protected override void Deactivate()
        {
            // The order is the reverse of Activate: the calibrator comes on last and goes off
            // first.
            Calibrator.Deactivate();
            base.Deactivate();
        }

        private void Start()
        {
            // A false return shows the calibrator's exception message, or a generic failure text
            // when no exception is given.
            if (!Calibrator.Start(out var exception, Earside.Both))
                SuiteProps.WarningMessageBox(exception?.Message ?? Resources.CalibrationFailed);
        }

        private void OnCalibratorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only State changes are passed on; other calibrator properties are ignored.
            if (args.PropertyName == nameof(IProbeResponseCalibrator.State))
            {
                OnPropertyChanged(nameof(IsCalibrating));
                UpdateCommands();
            }
        }

        /// <summary>
        /// Derived dialogs can override this to refresh more commands; it runs on every State
        /// change.
        /// </summary>
        protected virtual void UpdateCommands()
        {
            StartCommand.Update();
            StopCommand.Update();
        }
    }
}
