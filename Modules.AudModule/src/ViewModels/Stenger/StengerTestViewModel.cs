/*
 * Runs a Stenger test by driving two audiometer channels at one shared frequency, with the left
 * ear on SignalChannel and the right ear on MaskingChannel, each at its own level. Activate gets
 * the audiometer, configures both channels silent, subscribes to their audibility changes and
 * enables the patient response. Deactivate undoes the subscriptions and disables the patient
 * response. Test switches presentation for the ears included in Earside; commands and Earside
 * changes on the parent view model call it. UpdateDataSet binds the session's tone audiometry
 * data, shown as audiogram curves, and the Stenger data set, and Store writes the current levels
 * into one point per frequency.
 */
namespace Modules.AudModule.ViewModels.Stenger
{
    using System.ComponentModel;
    using System.Linq;
    using Common.Config.TestSettings;
    using Common.Data.Aud.Audiometry;
    using Common.Data.Aud.Common;
    using Common.Data.Aud.Stenger;
    using Common.Data.Helpers;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Data;
    using Common.Interfaces.Enums;
    using Common.Interfaces.ModuleInterface;
    using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
    using Common.ElvaNia.Module.ViewModels.Aud.Stenger;
    using Seldavex.MvvmTools.Collections;
    using Seldavex.MvvmTools.Collections.Interfaces;
    using Seldavex.MvvmTools.Commands;
    using Seldavex.MvvmTools.Helpers;
    using Seldavex.MvvmTools.Helpers.Implementations;
    using Modules.AudBaseModule.ViewModels;
    using Modules.BaseModule.ViewModels;

    internal class StengerTestViewModel : BaseDualToneTestViewModel, IStengerTestViewModel, IStengerDataViewModel
    {
        /// <summary>
        /// Holds the audibility flags behind IsSoundAudibleLeft (index 0) and IsSoundAudibleRight
        /// (index 1), filled from the channel change handlers.
        /// </summary>
        private readonly bool[] m_soundStatus = new bool[2];
        /// <summary>
        /// Wraps each curve of the audiometry data set in an AudiogramCurveViewModel; the
        /// AudDataSet setter replaces its base collection when another data set is bound.
        /// </summary>
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;

        private StengerGraphViewModel m_stengerGraphViewModel;
        private AudiometryDataSet m_audDataSet;
        private StengerDataSet m_stengerDataSet;
        private StengerCurveData m_stengerCurveData;

        public StengerTestViewModel(IModuleController moduleController, AudViewModel audViewModel)
            : base(TestId.Stenger, moduleController, audViewModel)
        {
            // m_audDataSet is passed as it stands when the constructor runs; the real tone
            // audiometry data arrives later through the AudDataSet setter.
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(
                 m_audDataSet,
                 curve => new AudiogramCurveViewModel(curve, m_audSettings));

            m_level = m_level2 = AudiometryGeneralSettings.DefaultLevel;
            StoreCommand = new ManualCommand(Store);
            // The handler returns early while the test is inactive, so parent changes only matter
            // during an active test.
            m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;
        }

        protected override void CreateSidePanels()
        {
        }

        protected override bool IsPulseSupported => true;

        protected override IDataSet IDataSet => m_stengerDataSet;

        /// <summary>
        /// Creates the curve on the first store, then finds or adds the point for the current
        /// frequency, so storing twice at 1000 Hz leaves one point holding the latest left and
        /// right levels. Each stored point is marked positive, and the curve's transducer is
        /// recorded for both ears.
        /// </summary>
        private void Store()
        {
            if (StengerCurveData == null)
            {
                StengerCurveData = new StengerCurveData();

                if (DataSet.FirstOrDefault(x => ReferenceEquals(x, StengerCurveData)) == null)
                {
                    DataSet.Add(StengerCurveData);
                }
            }

            StengerDataPoint stengerDataPoint = StengerCurveData.FirstOrDefault(n => n.Frequency == m_frequency);
            if (stengerDataPoint == null)
            {
                stengerDataPoint = new StengerDataPoint
                {
                    Frequency = m_frequency
                };

                StengerCurveData.Add(stengerDataPoint);
            }

            stengerDataPoint.LevelLeft = m_level;
            stengerDataPoint.LevelRight = m_level2;
            stengerDataPoint.IsPositive = true;

            m_stengerCurveData.TransducerData = new TransducerData(m_outputsViewModel.SelectedOutputViewModel.Transducer, Earside.Both);
        }

        private void OnAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!IsActive)
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(Earside):
                    // A change of Earside stops presentation by calling Test(false), which clears
                    // both channels.
                    Test(false);
                    break;
            }
        }

        /// <summary>
        /// Copies the left channel's audibility into IsSoundAudibleLeft whenever the channel
        /// reports a change.
        /// </summary>
        private void OnLeftChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(SignalChannel.IsSoundAudible))
            {
                IsSoundAudibleLeft = SignalChannel.IsSoundAudible;
            }
        }

        private void OnRightChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(SignalChannel.IsSoundAudible))
            {
                // Reads the flag from channel index 1 of the audiometer rather than from the event
                // sender.
                IsSoundAudibleRight = m_audiometer.Channels[1].IsSoundAudible;
            }
        }

        public bool IsTestingLeft
        {
            get { return SignalChannel.IsSignalPresented; }
            // Holding Ctrl keeps the tone on, because the channel receives value OR Ctrl: with
            // value false and Ctrl down, IsSignalPresented stays true, yet the property change is
            // still raised.
            set
            {
                if (value == IsTestingLeft)
                {
                    return;
                }

                var pulsed = KeyboardHelper.IsCtrlDown;
                SignalChannel.IsSignalPresented = value || pulsed;
                OnPropertyChanged(nameof(IsTestingLeft));
            }
        }

        public bool IsTestingRight
        {
            get { return MaskingChannel.IsSignalPresented; }
            // Same rule as IsTestingLeft, applied to MaskingChannel, which carries the right ear.
            set
            {
                if (value == IsTestingRight)
                {
                    return;
                }

                var pulsed = KeyboardHelper.IsCtrlDown;
                MaskingChannel.IsSignalPresented = value || pulsed;
                OnPropertyChanged(nameof(IsTestingRight));
            }
        }

        /// <summary>
        /// Does nothing without an audiometer or while the test action is disabled. With Earside
        /// Left and test true, the left channel presents and the right is set false; test false
        /// clears both.
        /// </summary>
        protected override void Test(bool test)
        {
            if (m_audiometer == null ||
                    !IsTestActionEnabled)
            {
                return;
            }

            // Both channel changes are made inside one SuspendUpdate scope on the audiometer.
            using (new SuspendUpdate(m_audiometer))
            {
                IsTestingLeft = Earside.Includes(Earside.Left) && test;
                IsTestingRight = Earside.Includes(Earside.Right) && test;
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            // A second Activate call on an already active test returns without redoing setup or
            // subscriptions.
            if (IsActive)
            {
                return;
            }

            if (m_audiometer == null)
            {
                // The audiometer is fetched only once; if the device has no IAudiometer interface
                // it stays null and the channel setup below is skipped.
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
                if (m_audiometer != null)
                {
                    PatientResponse = m_audiometer.PatientResponse;
                }
            }

            SetOutputsViewModel();

            // Both channels start silent with the current levels and the current frequency. The
            // left ear output goes to SignalChannel and the right ear output to MaskingChannel.
            using (new SuspendUpdate(m_audiometer))
            {
                if (m_audiometer != null)
                {
                    SignalChannel.Level = m_level;
                    SignalChannel.IsSignalPresented = false;
                    SignalChannel.PulseType = PulseType;
                    SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
                    SignalChannel.SignalType = SignalType.Tone;
                    SignalChannel.Frequency = m_frequency;

                    MaskingChannel.Level = m_level2;
                    MaskingChannel.IsSignalPresented = false;
                    MaskingChannel.PulseType = PulseType;
                    MaskingChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);
                    MaskingChannel.SignalType = SignalType.Tone;
                    MaskingChannel.Frequency = m_frequency;

                    SignalChannel.PropertyChanged += OnLeftChannelPropertyChanged;
                    MaskingChannel.PropertyChanged += OnRightChannelPropertyChanged;
                }
            }

            // Channels are configured and subscribed before the base activation runs; Earside is
            // forced to Both only at the end.
            base.Activate(loadDefaults);

            if (m_patientResponse != null)
            {
                m_patientResponse.IsEnabled = true;
            }

            Earside = Earside.Both;
        }

        public override void Deactivate(bool resetTest)
        {
            if (!IsActive)
            {
                return;
            }

            // Base deactivation runs first; the patient response and channel subscriptions are
            // then undone, mirroring Activate.
            base.Deactivate(resetTest);

            if (m_patientResponse != null)
            {
                m_patientResponse.IsEnabled = false;
            }

            // Unsubscribing is guarded by the same audiometer check Activate used when
            // subscribing.
            if (m_audiometer != null)
            {
                SignalChannel.PropertyChanged -= OnLeftChannelPropertyChanged;
                MaskingChannel.PropertyChanged -= OnRightChannelPropertyChanged;
            }
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        /// <summary>
        /// Created lazily on first access, for both ears, with this view model passed for both of
        /// the last two arguments.
        /// </summary>
        public StengerGraphViewModel ViewModel => m_stengerGraphViewModel ?? (m_stengerGraphViewModel = new StengerGraphViewModel(Earside.Both, this, this));

        public bool IsSoundAudibleLeft
        {
            get => m_soundStatus[0];
            set
            {
                // SetProperty reports whether the value changed, and only then is the combined
                // IsSoundAudible notification raised as well.
                if (SetProperty(value, ref m_soundStatus[0]))

                {
                    OnPropertyChanged(nameof(IsSoundAudible));
                }
            }
        }

        public bool IsSoundAudibleRight
        {
            get => m_soundStatus[1];
            set
            {
                if (SetProperty(value, ref m_soundStatus[1]))
                {
                    OnPropertyChanged(nameof(IsSoundAudible));
                }
            }
        }

        public override void UpdateDataSet(ISession session)
        {
            if (session == null)
            {
                // First throws InvalidOperationException when no Aud session exists, so the check
                // below only covers a null entry.
                session = m_moduleController.Sessions.First(m => m.ModuleId == ModuleId.Aud);
            }

            if (session == null)
            {
                return;
            }

            // FirstOrDefault yields null when the session has no tone audiometry data, leaving the
            // audiogram collection bound to null.
            AudDataSet = (AudiometryDataSet)session.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);
            DataSet = (StengerDataSet)session.FirstOrDefault(n => n.TestId == TestId.Stenger);
            if (DataSet == null)
            {
                // A missing Stenger data set is created and added to the session so later lookups
                // and saves find it.
                DataSet = new StengerDataSet();
                session.Add(DataSet);
            }

            // Binds the first curve of the set, or null for an empty set; Store creates the curve
            // in that case.
            StengerCurveData = DataSet.FirstOrDefault();
        }

        public StengerDataSet DataSet
        {
            get { return m_stengerDataSet; }
            set
            {
                // Compares by reference, so assigning the same instance raises no notification.
                if (m_stengerDataSet == value)
                {
                    return;
                }

                m_stengerDataSet = value;
                OnPropertyChanged(nameof(DataSet));
            }
        }

        public StengerCurveData StengerCurveData
        {
            get { return m_stengerCurveData; }
            set
            {
                SetProperty(value, ref m_stengerCurveData);

            }
        }

        public AudiometryDataSet AudDataSet
        {
            get { return m_audDataSet; }
            set
            {
                if (m_audDataSet == value)
                {
                    return;
                }

                m_audDataSet = value;
                // Rebinding the converter collection makes the audiogram curve view models follow
                // the newly assigned data set.
                m_audiogramCurveViewModels.BaseCollection = m_audDataSet;

                OnPropertyChanged(nameof(AudDataSet));
            }
        }

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => null;

        public override void ClearData()
        {
            // Removes the stored points but keeps the curve object; nothing happens when no curve
            // is bound.
            StengerCurveData?.Clear();
        }

        public ManualCommand StoreCommand { get; }

        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                // Only StartTestCommand turns the tones on; TestStarted and TestFinished both turn
                // them off, and other commands fall through to the base handler.
                case Commands.StartTestCommand:
                    Test(true);
                    return true;
                case Commands.TestStartedCommand:
                case Commands.TestFinishedCommand:
                    Test(false);
                    return true;
                default:
                    return base.CommandExecuter(command);
            }
        }

        protected override System.Windows.FrameworkElement GenerateView()
        {
            return new Views.Stenger.StengerTestView(this);
        }

        /// <summary>
        /// Explicit interface members expose base-class members under the IStengerTestViewModel
        /// contract.
        /// </summary>
        IPatientResponse IStengerTestViewModel.PatientResponse => PatientResponse;
        GeneralSettings IStengerTestViewModel.GeneralSettings => GeneralSettings;
        void IStengerTestViewModel.DeletePoint(System.Windows.Point point) => DeletePoint(point);
    }
}
