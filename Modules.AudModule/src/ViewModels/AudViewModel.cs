/*
 * Builds the audiometry module's main view model, and the constructor appends ten test view models
 * to Tests, each given the module controller and this instance. Replacing the hardware passes the
 * new audiometer to the word player and refreshes the calibrate and daily-check commands, which
 * can run only when the hardware is non-null and not simulated. AddActionButtons creates those
 * commands once and adds patient view, calibration and maintenance actions. Changing SelectedTest
 * shows the maintenance action only for tone audiometry, and Calibrate deactivates the selected
 * test while each calibration dialog is open and reactivates it afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Cores.AudCalibration.ViewModels;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.ACT.ViewModels;
using Modules.AudModule.Tinnitus.ViewModels;
using Modules.AudModule.ViewModels.Ablb;
using Modules.AudModule.ViewModels.QuickSin;
using Modules.AudModule.ViewModels.Sisi;
using Modules.AudModule.ViewModels.SpeechRecognition;
using Modules.AudModule.ViewModels.Stenger;
using Modules.AudModule.ViewModels.Tone;
using Modules.AudModule.ViewModels.ToneDecay;
using Modules.AudModule.ViewModels.WordRecognition;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels.Common;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.Icons;
using Common.SuiteTools;
using Modules.AudModule.Views.Tone;

namespace Modules.AudModule.ViewModels
{
    public class AudViewModel : BaseAudViewModel
    {
        /// <summary>
        /// Created on the first call to AddActionButtons, so both stay null until then; the
        /// Hardware setter refreshes them so their enabled state follows the current device.
        /// </summary>
        private ManualCommand m_calibrateCommand;
        private ManualCommand m_dailyCheckCommand;
        /// <summary>
        /// Kept so the SelectedTest setter can toggle its visibility; it is null until
        /// AddActionButtons has run.
        /// </summary>
        private IAction m_maintenanceAction;

    #region Constructors

        public AudViewModel(Module module)
            : base(module)
        {
            // GenerateGeneralSetup later hands these same settings to the general setup view
            // model.
            ShownTestSettings = m_audSettings.ShownTestSettings;

            // Tests are appended in this order, which becomes their order in the Tests collection.
            Tests.Add(new AudiometryTestViewModel(m_moduleController, this));
            Tests.Add(new SpeechRecognitionTestViewModel(m_moduleController, this));
            Tests.Add(new WordRecognitionTestViewModel(m_moduleController, this));
            Tests.Add(new ActTestViewModel(m_moduleController, this));
            Tests.Add(new QuickSinTestViewModel(m_moduleController, this));
            Tests.Add(new StengerTestViewModel(m_moduleController, this));
            Tests.Add(new SisiTestViewModel(m_moduleController, this));
            Tests.Add(new AblbTestViewModel(m_moduleController, this));
            Tests.Add(new ToneDecayTestViewModel(m_moduleController, this));
            Tests.Add(new TinnitusTestViewModel(m_moduleController, this));
        }

        #endregion

        protected override void Construct(IAudiometer audiometer)
        {
            base.Construct(audiometer);
        }

    #region Public Properties

        public override IHardware Hardware
        {
            get { return m_hardware; }
            protected set
            {
                // Assigning the same instance again returns early, so neither the base setter nor
                // the command refresh runs.
                if (ReferenceEquals(value, m_hardware))
                {
                    return;
                }

                // The checks below read m_hardware after the base setter has run.
                base.Hardware = value;
                if (m_hardware != null)
                {
                    // The word player is updated only when hardware is present; setting the
                    // hardware to null leaves the player with its previous audiometer.
                    IAudiometer audiometer = Audiometer;
                    if(m_wordPlayerViewModel != null)
                        m_wordPlayerViewModel.Audiometer = audiometer;
                }

                // Both commands' can-execute checks read m_hardware, so they must be re-queried
                // after every change; the null checks cover a hardware change that comes before
                // AddActionButtons.
                if (m_calibrateCommand != null)
                {
                    m_calibrateCommand.Update();
                }

                if (m_dailyCheckCommand != null)
                {
                    m_dailyCheckCommand.Update();
                }
            }
        }

        protected override bool AllowClearAllData
        {
            get { return true; }
        }

        #endregion

        #region Public Methods

        public override void Activate()
        {
            base.Activate();
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        protected override void AddActionButtons()
        {
            base.AddActionButtons();

            // The patient view action is tied to this view model's IsTone property through a
            // binding.
            m_actions.Add(new BaseAction(Resources.PatientView, new ManualCommand(ShowPatientView), new PatientAudiogramViewIcon(), null,
                new Binding("IsTone"){Source=this}));

            // The commands are created only once, so a repeated call reuses the same instances
            // that the Hardware setter refreshes.
            if (m_calibrateCommand == null)
            {
                m_calibrateCommand = new ManualCommand(Calibrate, () => m_hardware != null && !m_hardware.Device.IsSimulated);
            }
            
            if (m_dailyCheckCommand == null)
            {
                m_dailyCheckCommand = new ManualCommand(ShowMaintenance, () => m_hardware != null && !m_hardware.Device.IsSimulated);
            }

            m_extraActions.Add(new BaseAction(Resources.OpenCalibration, m_calibrateCommand, new CalibrationIcon()));
            // The assignment keeps a reference to this action so its visibility can follow the
            // selected test.
            m_extraActions.Add(m_maintenanceAction = new BaseAction(Resources.MaintenanceTesting_Title, m_dailyCheckCommand, new MaintenanceIcon()));
        }

        public override ITest SelectedTest
        {
            get => base.SelectedTest;
            set
            {
                base.SelectedTest = value;

                // Only tone audiometry shows the maintenance action; before the action buttons
                // exist the visibility step is skipped.
                if (m_maintenanceAction != null)
                    m_maintenanceAction.IsVisible = SelectedTest.TestId == TestId.ToneAudiometry; 
                
            }
        }

        internal void Calibrate()
        {
            // Calibration does nothing on a simulated device.
            if (m_hardware.Device.IsSimulated)
            {
                return;
            }

            SuiteProps.StartWaitCursor();

            // Holding Ctrl+Shift+E opens the equalizer calibration for the current transducer
            // instead, and returns without changing IsRecalibrated.
            if (KeyboardHelper.IsCtrlShiftDown)
            {
                if (KeyboardHelper.IsKeyDown(Key.E))
                {
                    SelectedTest.Deactivate(false);

                    SuiteProps.Dialog.ShowDialog(new CalibrateEqualizerViewModel(m_hardware, OutputsViewModel?.Transducer));

                    SelectedTest.Activate(false);
                    return;
                }
            }

            //initiate a recalibration of only the currently selected transducer if the currently selected transducer is calibrating with this audiometer
            if (CanCalibrate)
            {
                // The test stays deactivated while the dialog is open and is reactivated whatever
                // the dialog result.
                SelectedTest.Deactivate(false);

                //force a recalib
                bool result = SuiteProps.Dialog.ShowDialog(new TransducerSelectViewModel(m_hardware,
                    m_moduleController.SettingsManager, OutputsViewModel?.Transducer)).IsOK();

                SelectedTest.Activate(false);

                // The flag takes the dialog's result, so a cancelled transducer recalibration sets
                // it to false.
                IsRecalibrated = result;

            }
            else if (SuiteProps.Dialog.ShowDialog(new CalibrationInfoViewModel(m_calibrationSettings)).IsOK())
            {
                IsRecalibrated = true;
            }
        }

        public void ShowPatientView()
        {
            try
            {
                PatientAudiogramViewModel vm = new PatientAudiogramViewModel(m_moduleController);
                PatientAudiogramView control = BaseStyledWindow.GetOrCreateWindow<PatientAudiogramView>(vm);
                // The owner is the single active window, or null if none is active.
                control.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

                // A default Rect means no position has been saved yet, so the window keeps its
                // default placement.
                if(!m_windowsPositionSettings.PatientViewPosition.Position.Equals(default(Rect)))
                    WindowsPositionHelper.RecallPosition(m_windowsPositionSettings.PatientViewPosition.Position, control, false);

                control.ShowDialog();

                // The position is stored after the modal dialog closes, so the next opening
                // restores it.
                m_windowsPositionSettings.PatientViewPosition.Position = WindowsPositionHelper.StorePosition(control);

                // The view model is disposed only after the window has closed, because the dialog
                // blocks until then.
                vm.Dispose();
                vm = null;
                control = null;
                GC.Collect();
            }
            catch(Exception ex)
            {
                // Any failure while creating or showing the window is reported in a message box
                // instead of being thrown.
                SuiteProps.ErrorMessageBox(ex.Message);
            }
        }

        private void ShowMaintenance()
        {
            MaintenanceViewModel.Open(Audiometer, this, true);
        }

        #endregion

        protected override ISetup GenerateGeneralSetup()
        {
            // The setup receives the ShownTestSettings captured in the constructor.
            return new AudGeneralSetupViewModel(ShownTestSettings, this);
        }
    }
}
