/*
 * Runs a two-ear balance test on an audiometer whose two channels play the same tone frequency,
 * left on SignalChannel and right on MaskingChannel. Activate gets the audiometer, sets up both
 * channels, subscribes to their property changes and creates a DispatcherTimer. While a run is
 * going, the timer flips both channels on each tick, so the tone alternates between ears. Channel
 * events copy each ear's level and audibility into arrays that the bound properties read. Store
 * writes the current frequency and both levels as a point in the curve held by the session's Ablb
 * data set. Deactivate stops the run, drops the timer and unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;

using Common.Config.TestSettings;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Data.Aud.Common;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Ablb;
using Modules.AudBaseModule.ViewModels;
using Common.Data.Common;
using Common.Data;
using Common.ElvaNia.Module.ViewModels.Aud.Ablb;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;



namespace Modules.AudModule.ViewModels.Ablb
{
    internal class AblbTestViewModel : BaseDualToneTestViewModel, IAblbTestViewModel, IAblbDataViewModel
    {
        /// <summary>
        /// Created on first read of ViewModel and kept after that.
        /// </summary>
        private AblbGraphViewModel m_ablbGraphViewModel;
        /// <summary>
        /// Wraps the tone audiometry curves as audiogram curve view models; m_dataSet is still null
        /// here, so its source is set later through the DataSet setter.
        /// </summary>
        private readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;

        private AudiometryDataSet m_dataSet;
        private AblbDataSet m_ablbDataSet;

        private AblbCurveData m_ablbCurveData;
        /// <summary>
        /// Last level reported by each channel, in whole units: index 0 is left (SignalChannel),
        /// index 1 is right (MaskingChannel).
        /// </summary>
        private readonly int[] m_levels = new int[2];
        /// <summary>
        /// Last audibility per channel, same indexing as m_levels; a change to false is what counts
        /// toward stopping the run.
        /// </summary>
        private readonly bool[] m_soundStatus = new bool[2];

        private int m_counter;
        /// <summary>
        /// Null means the run goes on until stopped; once it has a value, Stop is called when
        /// m_counter reaches it.
        /// </summary>
        private int? m_maxCount;

        private bool m_isStarted;
        /// <summary>
        /// Set to null by Deactivate, so the next Activate builds a new timer that reads the
        /// current pulse period.
        /// </summary>
        private DispatcherTimer m_timer;

        public AblbTestViewModel(IModuleController moduleController, AudViewModel audViewModel)
            : base(TestId.Ablb, moduleController, audViewModel)
        {
            m_audiogramCurveViewModels =
                new
                    ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(
                    m_dataSet, curve => new AudiogramCurveViewModel(curve, AudSettings));

            StoreCommand = new ManualCommand(Store);
            DeleteCurrentPointCommand = new GenericManualCommand<AblbDataPoint>(DeletePoint);

            // Both ears start at the same default level until the channels report their own.
            m_levels[0] = m_levels[1] = AudiometryGeneralSettings.DefaultLevel;
        }

        protected override IDataSet IDataSet
        {
            get { return m_ablbDataSet; }
        }

        #region COMMANDS

        /// <summary>
        /// Creates the curve and adds it to the data set the first time, then appends a point with
        /// the current frequency and both ears' levels, refreshing the curve's transducer from the
        /// selected output each time.
        /// </summary>
        private void Store()
        {
            if (AblbCurveData == null)
            {
                AblbCurveData = new AblbCurveData();
                if (m_ablbDataSet.FirstOrDefault(x => x == AblbCurveData) == null)
                {
                    m_ablbDataSet.Add(AblbCurveData);
                }

            }
            AblbCurveData.TransducerData = new TransducerData(m_outputsViewModel.SelectedOutputViewModel.Transducer, Earside.Both);
            var point = new AblbDataPoint
            {
                Frequency = m_frequency
            };
            AblbCurveData.Add(point);
            point.LevelLeft = m_levels[0];
            point.LevelRight = m_levels[1];
        }

        #endregion

        /// <summary>
        /// Ignores the caller's units and always rounds in steps of 5.
        /// </summary>
        protected override int RoundLevel(double value, double min, double max, int? units = null)
        {
            return base.RoundLevel(value, min, max, 5);
        }

        /// <summary>
        /// A true request starts a run, or stops it if one is already going: only the left channel
        /// sounds at first, so each timer toggle swaps ears. A false request does not stop at once;
        /// it arms a countdown of inaudible transitions instead (6 if the pulse period is under
        /// 300, else 4), and does nothing while Ctrl is held.
        /// </summary>
        protected override void Test(bool test)
        {
            if (!IsTestActionEnabled) { return; }

            if (test)
            {
                if (m_isStarted)
                {
                    Stop();
                    return;
                }
                m_isStarted = true;
                m_counter = 0;
                // Clearing any countdown armed earlier makes the new run open-ended.
                m_maxCount = null;
                m_timer.Start();
                using (new SuspendUpdate(m_audiometer))
                {
                    SignalChannel.IsSignalPresented = true;
                    MaskingChannel.IsSignalPresented = false;
                }
            }
            else if (!Seldavex.MvvmTools.Helpers.Implementations.KeyboardHelper.IsCtrlDown)
            {
                m_counter = 0;
                m_maxCount = AudSettings.AblbSettings.PulsePeriod < 300 ? 6 : 4;
            }
        }

        /// <summary>
        /// The timer is stopped even when no run is active, so a timer left running after Activate
        /// cannot keep toggling.
        /// </summary>
        protected override void Stop()
        {
            m_timer?.Stop();
            if (!m_isStarted) { return; }
            m_isStarted = false;
            using (new SuspendUpdate(m_audiometer))
            {
                SignalChannel.IsSignalPresented = false;
                MaskingChannel.IsSignalPresented = false;
            }
        }

        /// <summary>
        /// A null session falls back to the first Aud session. The audiometry set feeds the
        /// audiogram overlay, and an Ablb set is created and added to the session if missing. The
        /// current curve becomes the first stored curve, or null if there is none.
        /// </summary>
        public override void UpdateDataSet(ISession session)
        {
            if (session == null)
                session = m_moduleController.Sessions.FirstOrDefault(m => m.ModuleId == ModuleId.Aud);
            DataSet = session.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) as AudiometryDataSet;
            m_ablbDataSet = session.FirstOrDefault(n => n.TestId == TestId.Ablb) as AblbDataSet;
            if (m_ablbDataSet == null)
            {
                m_ablbDataSet = new AblbDataSet();
                session.Add(m_ablbDataSet);
            }
            AblbCurveData = m_ablbDataSet.FirstOrDefault();
        }

        /// <summary>
        /// When the selected output changes, keeps the frequency on a calibrated left-ear tone
        /// value and rebinds both channels to the new transducer.
        /// </summary>
        private void OutputsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "SelectedOutputViewModel" && m_outputsViewModel != null)
            {
                var frequencies = m_outputsViewModel.SelectedOutputViewModel.Transducer.Calibration.GetCalibratedFrequencies(
                    Earside.Left, SignalType.Tone);
                if (!frequencies.Contains(m_frequency))
                {
                    // Picks the next higher calibrated frequency; none higher gives 0, so the last
                    // one is used. With {250, 500, 1000}: 750 goes to 1000, and 2000 also ends at
                    // 1000.
                    var frequency = frequencies.FirstOrDefault(n => n > m_frequency);
                    if (frequency == 0) { frequency = frequencies.LastOrDefault(); }
                    Frequency = frequency;
                }
                m_audiometer.Channels[0].OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
                m_audiometer.Channels[1].OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);

                OnPropertyChanged("Transducer");
            }
        }

        /// <summary>
        /// Mirrors hardware channel changes into this view model; the sender's Index selects the
        /// ear.
        /// </summary>
        private void OnSignalChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var channel = sender as ISignalChannel;
            var index = channel.Index;
            switch (e.PropertyName)
            {
                case "Level":
                    m_levels[index] = (int)channel.Level;
                    OnPropertyChanged(index == 0 ? nameof(LeftLevel) : nameof(RightLevel));
                    break;
                case "IsSoundAudible":
                    if (index == 0) { SoundStatusLeft = m_audiometer.Channels[index].IsSoundAudible; }
                    else { SoundStatusRight = m_audiometer.Channels[index].IsSoundAudible; }

                    // The flag was just updated above, so this branch runs when the ear has turned
                    // inaudible; each such event counts toward the armed countdown. For example,
                    // with a pulse period of 200 the run stops after 6 events.
                    if (!m_soundStatus[index])
                    {
                        if (m_maxCount.HasValue)
                        {
                            m_counter++;
                            if (m_counter >= m_maxCount) { Stop(); }
                        }
                        if (m_isStarted) { m_timer.Start(); }
                    }

                    // Combined properties are announced only on right-channel changes, once per
                    // pair of changes.
                    if (index == 1) { OnPropertyChanged(nameof(IsSoundAudible)); }
                    break;
                case "IsSignalPresented":
                    if (index == 1) { OnPropertyChanged(nameof(IsSignalPresented)); }
                    break;
                case "Frequency":
                    m_frequency = m_audiometer.Channels[index].Frequency;
                    OnPropertyChanged(nameof(Frequency));
                    break;
            }
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels
        {
            get { return m_audiogramCurveViewModels; }
        }

        public int LeftLevel
        {
            get { return m_levels[0]; }
            // Writes go to the hardware channel only; m_levels, and so the getter, change once the
            // channel raises its Level event.
            set
            {
                if (m_audiometer == null || m_audiometer.Channels[0].Level == value) { return; }
                m_audiometer.Channels[0].Level = value;
            }
        }

        public int RightLevel
        {
            get { return m_levels[1]; }
            set
            {
                if (m_audiometer == null || m_audiometer.Channels[1].Level == value) { return; }
                m_audiometer.Channels[1].Level = value;
            }
        }

        public bool SoundStatusLeft
        {
            get { return m_soundStatus[0]; }
            set
            {
                if (SetProperty(value, ref m_soundStatus[0]))
                {
                    OnPropertyChanged("IsSoundAudible");
                }
            }
        }

        public bool SoundStatusRight
        {
            get { return m_soundStatus[1]; }
            set
            {
                if (SetProperty(value, ref m_soundStatus[1]))
                {
                    OnPropertyChanged(nameof(IsSoundAudible));
                }
            }
        }

        public AblbCurveData AblbCurveData
        {
            get { return m_ablbCurveData; }
            set { SetProperty(value, ref m_ablbCurveData); }
        }

        /// <summary>
        /// Setting a non-null set rebinds the audiogram curve collection to it; null keeps the
        /// previous binding.
        /// </summary>
        public AudiometryDataSet DataSet
        {
            get { return m_dataSet; }
            set
            {
                if (m_dataSet == value) { return; }
                m_dataSet = value;
                if (m_dataSet != null) { m_audiogramCurveViewModels.BaseCollection = m_dataSet; }
                OnPropertyChanged(nameof(DataSet));
            }
        }

        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels
        {
            get { return null; }
        }

        /// <summary>
        /// Does nothing when already active, and stops after the outputs step if no audiometer
        /// interface is found, so no timer or handlers are set up in that case.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive) { return; }

            if (m_audiometer == null)
            {
                m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
                if (m_audiometer != null)
                {
                    PatientResponse = m_audiometer.PatientResponse;
                }
                LevelDownCommand.Update();
                LevelUpCommand.Update();
                Level2DownCommand.Update();
                Level2UpCommand.Update();
            }

            if (m_outputsViewModel == null) { SetOutputsViewModel(); }
            if (m_audiometer == null) { return; }

            base.Activate(loadDefaults);

            // Pushes the remembered levels and the shared frequency into both channels, both
            // silent and continuous, left on the signal channel and right on the masking channel.
            using (new SuspendUpdate(m_audiometer))
            {
                SignalChannel.Level = m_levels[0];
                SignalChannel.IsSignalPresented = false;
                SignalChannel.PulseType = PulseType.Continuous;
                SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Left);
                SignalChannel.SignalType = SignalType.Tone;
                SignalChannel.Frequency = m_frequency;

                MaskingChannel.Level = m_levels[1];
                MaskingChannel.IsSignalPresented = false;
                MaskingChannel.PulseType = PulseType.Continuous;
                MaskingChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside.Right);
                MaskingChannel.SignalType = SignalType.Tone;
                MaskingChannel.Frequency = m_frequency;

                SignalChannel.PropertyChanged += OnSignalChannelPropertyChanged;
                MaskingChannel.PropertyChanged += OnSignalChannelPropertyChanged;
            }

            if (m_patientResponse != null) { m_patientResponse.IsEnabled = true; }

            Level2 = Level;

            if (m_timer == null)
            {
                // The tick interval is half the pulse period: a period of 400 gives a 200 ms tick,
                // so each ear is on for 200 ms and off for 200 ms.
                m_timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(AudSettings.AblbSettings.PulsePeriod / 2)
                };
            }
            m_timer.Tick += (s, e) => { ToggleChannels(); };
        }

        /// <summary>
        /// Stop runs before the timer is dropped so both channels are left silent.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            Stop();

            m_timer?.Stop();
            m_timer = null;

            base.Deactivate(resetTest);

            if (m_patientResponse != null) { m_patientResponse.IsEnabled = false; }

            if (m_audiometer != null)
            {
                // DeSubscribe from fetching data
                SignalChannel.PropertyChanged -= OnSignalChannelPropertyChanged;
                MaskingChannel.PropertyChanged -= OnSignalChannelPropertyChanged;
            }
        }

        /// <summary>
        /// True while either ear is sounding, which is nearly always during a run.
        /// </summary>
        public override bool IsSignalPresented
        {
            get
            {
                return SignalChannel.IsSignalPresented || MaskingChannel.IsSignalPresented;
            }
            set
            {
                base.IsSignalPresented = value;
            }
        }

        /// <summary>
        /// Inverts each channel while a run is active; once m_isStarted is false, a pending tick
        /// switches both channels off instead.
        /// </summary>
        private void ToggleChannels()
        {
            using (new SuspendUpdate(m_audiometer))
            {
                SignalChannel.IsSignalPresented = m_isStarted && !SignalChannel.IsSignalPresented;
                MaskingChannel.IsSignalPresented = m_isStarted && !MaskingChannel.IsSignalPresented;
            }
        }

        /// <summary>
        /// Does nothing when there is no curve or it holds no data.
        /// </summary>
        public override void ClearData()
        {
            if (AblbCurveData?.HasData ?? false)
            {
                AblbCurveData.Clear();
            }
        }

        private void DeletePoint(AblbDataPoint dataPoint)
        {
            if (AblbCurveData.HasData)
            {
                AblbCurveData.Remove(dataPoint);
            }
        }

        protected override void SetMaskingOutputsViewModel()
        {
        }


        protected override void CreateSidePanels()
        {
        }

        #region IAblbDataViewModel

        /// <summary>
        /// Passes this instance twice, as both arguments the graph needs, with both ears shown.
        /// </summary>
        public AblbGraphViewModel ViewModel
        {
            get
            {
                return m_ablbGraphViewModel ?? (m_ablbGraphViewModel = new AblbGraphViewModel(Earside.Both, this, this));
            }
        }

        /// <summary>
        /// Maps device and keyboard commands onto this test; Toggle and Stop both arm the countdown
        /// rather than stopping at once, and unknown commands fall through to the base class.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.FrequencyUp: FrequencyUpCommand.Execute(null); return true;
                case Commands.FrequencyDown: FrequencyDownCommand.Execute(null); return true;
                case Commands.TestOn: Test(true); return true;
                case Commands.Toggle:
                case Commands.Stop: Test(false); return true;
                case Commands.Back: m_audViewModel.BackCommand.Execute(null); return true;
                case Commands.DataAdd: StoreCommand.Execute(AudStatus.Undefined); return true;
                case Commands.DataSubtract: StoreCommand.Execute(AudStatus.NoResponse); return true;
                default:
                    return base.CommandExecuter(command);
            }
        }

        #endregion

        public ManualCommand StoreCommand { get; private set; }

        public ICommand DeleteCurrentPointCommand { get; private set; }

        protected override FrameworkElement GenerateView()
        {
            return new Modules.AudModule.Views.Ablb.AblbView(this);
        }

        /// <summary>
        /// Calls are compiled in only when ABLB_DEBUG is defined; otherwise the calls and their
        /// arguments are removed.
        /// </summary>
        [Conditional("ABLB_DEBUG")]
        private void DebugLine(string s)
        {
            Debug.WriteLine(s);
        }

        #region AblbTestViewModel

        /// <summary>
        /// Explicit interface members expose the inherited properties under the IAblbTestViewModel
        /// contract.
        /// </summary>
        IPatientResponse IAblbTestViewModel.PatientResponse
        {
            get { return PatientResponse; }
        }

        GeneralSettings IAblbTestViewModel.GeneralSettings
        {
            get { return GeneralSettings; }
        }

        #endregion


    }
}
