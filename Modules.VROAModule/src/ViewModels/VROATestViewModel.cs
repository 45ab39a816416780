/*
 * Runs a visual reinforcement hearing test in which an external client application, reached
 * through the VROA wrapper on a configured port, decides which tone to present and which reward
 * video to play, and returns thresholds when results are saved. Activation configures the
 * audiometer's signal channel and then calls NALVROASetup, which attaches the wrapper events,
 * opens the connection and sends the transducer type, maximum levels, frequency flags and reward
 * titles. Wrapper callbacks then set ear, frequency and level, start timed signals, play reward
 * videos and store points in the audiogram data set. Deactivation, setup and playlist changes
 * detach the events and close the connection, and ResetWrapper or NALVROASetup reopens it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.VROA;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROA.VROAWrapper;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views;
using Modules.VROAModule.Views.SidePanels;
using Resources = Common.Localization.Properties;

#region Using - bottom

using Common.Icons;

#endregion

#pragma warning disable CS0562

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Masking and the second level are switched off for this test, so the screen works with a
    /// single signal channel whose tone is driven by the client's stimulus callbacks.
    /// </summary>
    internal class VROATestViewModel : BaseVRATestViewModel
    {
        #region Fields

        /// <summary>
        /// Owned by this view model: created once in the constructor, opened in NALVROASetup and
        /// OnSetup, and closed in Deactivate, OnSetup and ResetWrapper.
        /// </summary>
        private readonly Modules.VROA.VROAWrapper.VROAWrapper m_vroaWrapper;
        /// <summary>
        /// Restarted on every stimulus with an interval of ResponseWindow plus StimulusLength, for
        /// example 2 s plus 1.5 s gives 3.5 s.
        /// </summary>
        private readonly DispatcherTimer m_responseWindow = new DispatcherTimer();
        /// <summary>
        /// Index i here matches index i of the threshold arrays from the client and of the max
        /// level array sent to it, so index 3 always means 1500 Hz.
        /// </summary>
        private readonly int[] m_frequencies = {250, 500, 1000, 1500, 2000, 3000, 4000, 8000};
        private bool m_isDeviceConnected;
        private bool m_isSignalStarted;
        /// <summary>
        /// Filled with start and stop stamps, mode changes, scoring notes and the formatted client
        /// log; ClearLogCommand empties it.
        /// </summary>
        private IObservableCollection<string> m_testLog = new AsyncObservableCollection<string>();
        /// <summary>
        /// Set from the client's ModeEntry event; Conditioning changes how the ear side is chosen
        /// for stimuli and transducer updates.
        /// </summary>
        private TestModeEntry m_testMode;
        /// <summary>
        /// Cached copy of the configured port, compared in OnSetup so the connection is only
        /// reopened when the setting really changed.
        /// </summary>
        private ushort m_portNumber;

        #endregion

        #region Constructors

        /// <summary>
        /// Both settings objects report to one handler, which reacts to FFBinaural here and passes
        /// every change on to the base.
        /// </summary>
        public VROATestViewModel(IModuleController moduleController, VROAViewModel vroaViewModel) : base(
            TestId.VROA, moduleController, vroaViewModel)
        {
            m_vroaWrapper = new Modules.VROA.VROAWrapper.VROAWrapper();
            ClearLogCommand = new Command(() => { TestLog?.Clear(); });
            VROASettings.PropertyChanged += OnVROASettingsPropertyChanged;
            VRACommonSettings.PropertyChanged += OnVROASettingsPropertyChanged;
            m_portNumber = VRACommonSettings.PortNumber;
        }

        /// <summary>
        /// Panels are built only once; later calls find the list filled and leave the active panel
        /// as it is.
        /// </summary>
        protected override void CreateSidePanels()
        {
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new VROAControls(this)));
                m_sidePanels.Add(new BaseSidePanel(new Eye(), new VRAOverlays(this)));
                m_sidePanels.Add(new BaseSidePanel(new LogIcon(), new VROATestLog(this)));
                // The controls panel, added first, is shown by default.
                ActiveSidePanel = m_sidePanels[0];
            }
        }
        
        #endregion

        #region Public methods

        /// <summary>
        /// setupShown is true when setup is opening, so the connection is dropped; when false,
        /// setup has closed and the connection is restored with the current settings.
        /// </summary>
        public override void OnSetup(bool setupShown)
        {
            base.OnSetup(setupShown);
            if (!setupShown)
            {
                // If the port moved, for example from 5000 to 5001, an active test closes and
                // reopens on 5001; an unchanged port keeps the existing connection.
                if (m_portNumber != VRACommonSettings.PortNumber)
                {
                    m_portNumber = VRACommonSettings.PortNumber;
                    if (IsActive)
                    {
                        m_vroaWrapper.Close();
                        if (!m_vroaWrapper.Open(Configuration.MainWindowHandle, m_portNumber))
                        {
                            SuiteProps.MessageBox(VRAResources.VRACannotConnectToApp, Resources.Resources.Error, MessageBoxButton.OK);
                        }
                    }
                }
                // Playlists are reloaded before NALVROASetup so the reward titles it sends come
                // from the current playlist.
                VRAPlaylistManager.Load();
                NALVROASetup();
            }
            else
            {
                // Closing while setup is open lets the port or other settings change without a
                // live connection; the branch above reconnects afterwards.
                if (IsActive)
                {
                    IsDeviceConnected = false;
                    SubscribeVRAEvents(false);
                    m_vroaWrapper.Close();
                    VRAPlaylistManager.Reset();
                }
            }
        }

        public override void Activate(bool loadDefaults = true)
        {
            if (!IsActive)
            {
                // The audiometer interface is looked up only once; the audiogram icon mode is set
                // at the same time, since it depends on the hardware being simulated or on
                // TraditionalVRA.
                if (m_audiometer == null)
                {
                    m_audiometer = VROAViewModel.Hardware.Device.GetInterface<IAudiometer>();

                    foreach (var audiogramViewModel in m_audiogram)
                    {
                        audiogramViewModel.AsIcon = 
                            VROAViewModel.Hardware.Device.IsSimulated || TraditionalVRA;
                    }

                    if (m_audiometer != null)
                    {
                        PatientResponse = m_audiometer.PatientResponse;
                    }
                }

                // The outputs view model must exist before the output channel is created further
                // down.
                if (m_outputsViewModel == null)
                {
                    SetOutputsViewModel();
                }

                base.Activate(loadDefaults);

                // Groups all channel and audiometer changes so they are applied together instead
                // of one by one.
                using (new SuspendUpdate(m_audiometer))
                {
                    if (loadDefaults)
                    {
                        // Defaults apply only when requested; otherwise the values kept from the
                        // previous activation are pushed to the channel below.
                        SignalType = VRACommonSettings.DefaultSignalType;
                        Level = AudiometryGeneralSettings.DefaultLevel;
                        PulseType = VRACommonSettings.DefaultPulseType;
                    }

                    // The device is set to HL mode before the screen's own audio mode is
                    // applied.
                    m_audiometer.AudioMode = AudioMode.HL;
                    AudioMode = VRACommonSettings.TestAudioMode.ToAudioMode(OutputType);

                    // Channel changes reach OnMainChannelPropertyChanged, which keeps the
                    // wrapper's max levels and transducer type in step; Deactivate removes this
                    // handler.
                    SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
                    SignalChannel.IsSignalPresented = m_isSignalPresented;
                    SignalChannel.PulseType = m_pulseType;

                    // The output channel is built for the current ear side of the audiometry view
                    // model.
                    SignalChannel.OutputChannel =
                        m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);

                    SignalChannel.SignalType = SignalType;
                    SignalChannel.Frequency = m_frequency;
                    SignalChannel.Level = m_level;
                    // Pulse timing is set after the pulse type it depends on.
                    SetPulseTiming();
                    
                    m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                    m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;
                    
                }
                if (loadDefaults)
                {
                    VRAPlaylistManager.Load();
                }

                // Removing before adding keeps exactly one subscription, however often Activate
                // runs.
                VRAPlaylistManager.PropertyChanged -= OnVRAPlaylistManagerPropertyChanged;
                VRAPlaylistManager.PropertyChanged += OnVRAPlaylistManagerPropertyChanged;
                // A plain deactivate kept the connection open but detached its events, and setup
                // skips an open connection, so they are attached again here.
                if (m_vroaWrapper.IsOpen)
                {
                    SubscribeVRAEvents(true);
                }
                // Opens the connection only if it is not already open, so a kept connection is not
                // reset.
                NALVROASetup();
            }
        }

        /// <summary>
        /// resetTest true ends the test, closes the connection and resets the playlists; false only
        /// detaches events and handlers, leaving the connection open for the next Activate.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            if (IsActive)
            {
                if (resetTest)
                {
                    IsDeviceConnected = false;
                    // IsDeviceConnected is cleared first, so StopVRA here does not send
                    // SaveResults or QuitTest to the client; it only stops the local test and logs
                    // the stop.
                    StopVRA();
                }
                VROASettings.PropertyChanged -= OnVROASettingsPropertyChanged;
                VRACommonSettings.PropertyChanged -= OnVROASettingsPropertyChanged;
                VRAPlaylistManager.PropertyChanged -= OnVRAPlaylistManagerPropertyChanged;
                SubscribeVRAEvents(false);
                base.Deactivate(resetTest);
                if (resetTest)
                {
                    // Closed after base.Deactivate has run, so base teardown happens while the
                    // connection still exists.
                    m_vroaWrapper.Close();
                    VRAPlaylistManager.Reset();
                }

                // Signal and masking are switched off so no tone stays on after leaving the
                // screen.
                IsSignalPresented = false;
                IsMaskingPresented = false;
                // The channel handlers were only attached once an audiometer was found, so they
                // are only removed in that case.
                if (m_audiometer != null)
                {
                    SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
                    MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
                }
            }
        }
        
        /// <summary>
        /// Set by the handshake event and cleared on close, quit, reset and setup; StopVRA only
        /// talks to the client when this is true.
        /// </summary>
        public bool IsDeviceConnected
        {
            get => m_isDeviceConnected;
            set => SetProperty(value, ref m_isDeviceConnected);
        }

        public override IObservableCollection<string> TestLog
        {
            get => m_testLog;
            set => SetProperty(value, ref m_testLog);
        }

        public TestModeEntry TestMode
        {
            get => m_testMode;
            set => SetProperty(value, ref m_testMode);
        }
        public override bool ShowLevel2 => false;
        public override bool IsMaskingSupported => false;
        #endregion

        #region Private methods

        /// <summary>
        /// Builds one max level per test frequency from the channel's tone limit, truncated to int
        /// and passed through RoundLevel, and sends the array to the client; SignalType.Tone is
        /// always used, even when this runs after a signal type change.
        /// </summary>
        private void UpdateVROAMaxLevels()
        {
            var testMaxLevels = new int[m_frequencies.Length];

            for (var i = 0; i < m_frequencies.Length; i++)
            {
                testMaxLevels[i] = RoundLevel((int)SignalChannel.GetMaxLevel(m_frequencies[i], SignalType.Tone), SignalChannel);
            }

            m_vroaWrapper.MaxTestLevels = testMaxLevels;
        }
        
        /// <summary>
        /// Sends the converted transducer to the client; with a free field transducer, the binaural
        /// convention on and any mode but Conditioning, the ear side is forced to Both.
        /// </summary>
        private void UpdateVROATransducerType()
        {
            if (SignalChannel.OutputChannel?.Transducer != null)
            {
                m_vroaWrapper.TransducerType = ConvertAUDTransducerTypeToVROATransducerType(SignalChannel.OutputChannel?.Transducer);
                if (SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.FFBinaural &&
                    TestMode != TestModeEntry.Conditioning)
                {
                    Earside = Earside.Both;
                }
            }
            // The binaural flag and max levels are sent even when no transducer is set.
            m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;
            
            UpdateVROAMaxLevels();
        }

        /// <summary>
        /// The returned value is passed back to the wrapper: EnterTest returns 1 after the test
        /// starts, every other event returns 0.
        /// </summary>
        private int OnVROAEvent(VROAEventType vroaEventType, int param)
        {
            switch (vroaEventType)
            {
                case VROAEventType.HandshakeOK:
                    IsDeviceConnected = true;
                    break;

                case VROAEventType.ClientAppCloseConnection:
                    IsDeviceConnected = false;
                    break;

                case VROAEventType.VROA_EVENT_TEST_PAUSED:
                    // A pause from the client stops the local test.
                    StopVRA();
                    break;

                case VROAEventType.EnterTest:
                    StartVRA();
                    return 1;

                case VROAEventType.ClientAppQuitTest:
                    // Marking the device disconnected first keeps StopVRA from sending SaveResults
                    // and QuitTest back to a client that has already quit.
                    IsDeviceConnected = false;
                    StopVRA();
                    break;

                case VROAEventType.ModeEntry:
                    // param is parsed through its decimal text; Enum.Parse accepts numeric
                    // strings, so 2 gives the member with value 2, or an undefined value if no
                    // member has it.
                    TestMode = (TestModeEntry)Enum.Parse(typeof(TestModeEntry), param.ToString());
                    TestLog.Add($"{VRAResources.VRATestModeMessage}: {TestMode}");
                    break;

                case VROAEventType.Undefined:
                    SuiteProps.WarningMessageBox("Resources.Unknown");
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Called for each stimulus the client asks for; the ear, frequency, level and duration
        /// come from the client.
        /// </summary>
        private void OnVROAStimulusPresentEvent(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration)
        {
            // Without a running local test the client is told to save and quit, and the stimulus
            // is not presented.
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
                return;
            }

            using (new SuspendUpdate(m_audiometer))
            {
                // In Conditioning the client's ear is used as sent; otherwise a free field
                // transducer with the binaural convention forces Both. The ear number is cast
                // directly, so client values must match Earside values.
                if (TestMode == TestModeEntry.Conditioning)
                {
                    Earside = (Earside) ear;
                }
                else if (SignalChannel.OutputChannel?.Transducer.Type == TransducerType.FF 
                         && VRACommonSettings.FFBinaural)
                {
                    Earside = Earside.Both;
                }
                else
                {
                    Earside = (Earside) ear;
                }

                // Ear, frequency and level are applied together inside one suspended update.
                Frequency = frequency;
                Level = level;
            }

            // The duration arrives in milliseconds and StimulusLength is in seconds, so 1500 ms
            // becomes 1.5 s and 800 ms 0.8 s.
            VROASettings.StimulusLength = msDuration / 1000d;
            // Starts the timed signal with the length set just above.
            Test(true);
        }
        /// <summary>
        /// Plays the reward video the client selects by id; the duration is converted from
        /// milliseconds, so 3000 plays for 3 s.
        /// </summary>
        private void OnVROARewardPresentEvent(int rewardId, int msDuration)
        {
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }

            VRAPlaylistManager.Select(rewardId);
            PlayVideo(TimeSpan.FromSeconds(msDuration / 1000d));
        }
        
        
        /// <summary>
        /// Same as the single monitor reward, with the client's screen side converted through
        /// ToScreenSide.
        /// </summary>
        private void OnVROARewardPresent2MonitorsEvent(int rewardId, int msDuration, int screenSide)
        {
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }
            
            VRAPlaylistManager.Select(rewardId);
            var duration = msDuration / 1000d;
            PlayVideo(screenSide.ToScreenSide(), TimeSpan.FromSeconds(duration));
        }
        
        /// <summary>
        /// Each threshold array is parallel to m_frequencies, so leftThresholds[0] is the 250 Hz
        /// result.
        /// </summary>
        private void OnVROASaveResultsEvent(int[] leftThresholds, int[] rightThresholds, string log)
        {
            if (SignalChannel.OutputChannel?.Transducer != null)
            {
                // Free field with ScoreAlwaysAsBinaural stores the lower of both ears per
                // frequency as Both; left 40 and right 35 stores 35, and left 999 with right 30
                // stores 30.
                if (SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
                {
                    TestLog.Add($"{Resources.SettingsResources.FreeFieldBinauralScoring}: {VRACommonSettings.ScoreAlwaysAsBinaural.ToString()}");
                    Earside = Earside.Both;
                    for (var i = 0; i < m_frequencies.Length; i++)
                    {
                        StorePoint(Earside.Both, m_frequencies[i], Math.Min(leftThresholds[i], rightThresholds[i]));
                    }
                }
                else
                {
                    // When the ear side is already Both, only the left array is used.
                    if (Earside == Earside.Both)
                    {
                        for (var i = 0; i < m_frequencies.Length; i++)
                        {
                            StorePoint(Earside.Both, m_frequencies[i], leftThresholds[i]);
                        }
                    }
                    else
                    {
                        // An ear whose levels are all 999 is skipped; otherwise every frequency is
                        // passed on, and StorePoint ignores the single 999 entries.
                        if (leftThresholds.Any(level => level != 999))
                        {
                            for (var i = 0; i < m_frequencies.Length; i++)
                            {
                                StorePoint(Earside.Left, m_frequencies[i], leftThresholds[i]);
                            }
                        }

                        if (rightThresholds.Any(level => level != 999))
                        {
                            for (var i = 0; i < m_frequencies.Length; i++)
                            {
                                StorePoint(Earside.Right, m_frequencies[i], rightThresholds[i]);
                            }
                        }
                    }
                }
            }

            // Blank client logs add no line.
            if (!string.IsNullOrWhiteSpace(log))
            {
                TestLog.Add(FormatTestLog(log));
            }
        }

        /// <summary>
        /// Finds the threshold curve for this ear, selected transducer, audio mode and aided state;
        /// with create set, a missing curve is built from the current channel settings and added to
        /// the data set.
        /// </summary>
        public AudiometryCurveData GetCurrentAudiogram(Earside earside, bool create = false)
        {
            var audiogram = DataSet.GetAudiogram(earside, OutputsViewModel.SelectedOutputViewModel.Transducer, AudioMode, ThresholdType.Threshold, m_isAided);

            if (audiogram == null && create)
            {
                audiogram = DataSet.CreateCurve();
                audiogram.AudioMode = m_audioMode;
                audiogram.Signal = SignalChannel.SignalType;
                audiogram.IsPulsed = SignalChannel.PulseType.IsPulsed();
                audiogram.ThresholdType = ThresholdType.Threshold;
                audiogram.TransducerData = new TransducerData(OutputsViewModel.SelectedOutputViewModel.Transducer, earside);
                audiogram.Earside = earside;
                audiogram.IsAided = m_isAided;
                // Subscribed here so later point changes on the new curve reach the base handler.
                audiogram.CollectionChanged += OnAudiometryCurveDataCollectionChanged;
                DataSet.Add(audiogram);
            }

            return audiogram;
        }
        
        /// <summary>
        /// Stores a threshold in the current curve; existing points are updated instead of
        /// duplicated, and levels of 999 are not stored.
        /// </summary>
        private void StorePoint(Earside earside, int frequency, int level, AudStatus status = AudStatus.Heard)
        {
            // A request for Both uses the current Earside property; callers set it to Both before
            // storing binaural points.
            var audiogram = GetCurrentAudiogram(
                earside == Earside.Both? Earside: earside, 
                true);

            // Read-only curves are left untouched.
            if (audiogram.IsReadOnly)
            {
                return;
            }
            
            // The curve's transducer is replaced when it is missing or differs from the outputs
            // view model's current transducer.
            if(audiogram.TransducerData?.Transducer == null || !audiogram.TransducerData.Transducer.Equals(OutputsViewModel.Transducer))
            {
                audiogram.TransducerData = new TransducerData(OutputsViewModel.Transducer, earside);
            }

            var isMasked = MaskingChannel.IsSignalPresented;
            // At most one point per frequency is looked up; the first match is updated.
            var point = audiogram.FirstOrDefault(n => n.Frequency == frequency);
            if (level != 999)
            {
                if (point == null)
                {
                    point = new AudiometryDataPoint
                            {
                                Frequency = frequency,Level = level,
                                MaskingLevel = isMasked? Level2: (int?) null,
                                Status = status
                            };

                    audiogram.Add(point);
                }
                else if (isMasked || AudiometryViewSettings.ShowUnmaskedPoints)
                {
                    // A masked result, or any result when unmasked points are shown, replaces the
                    // main threshold; otherwise it is kept as the unmasked threshold only.
                    point.SetThreshold(level, status, isMasked ? Level2 : (int?) null);
                }
                else
                {
                    point.SetUnmaskedThreshold(level, status, false);
                }
            }

            // Runs even when nothing was stored, so the delete command state always follows the
            // latest call.
            DeletePointCommand.Update();
        }
        
        protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            // The removal only runs if the curve is present and may be deleted.
            return curveData != null && CanDeleteCurve(curveData) && DataSet.Remove(curveData as AudiometryCurveData);
        }

        /// <summary>
        /// The start is logged only when the base actually started the test, together with the
        /// transducer in use.
        /// </summary>
        protected override void StartVRA()
        {
            base.StartVRA();
            if (IsVRAStarted)
            {
                TestLog.Add(VRAResources.VRATestStartedLogMessage+" "+DateTime.Now);
                TestLog.Add(Resources.Resources.Transducer+": "+SignalChannel.OutputChannel.Transducer);
            }
        }


        /// <summary>
        /// Does nothing without a running test; results are saved and the client told to quit only
        /// while connected, and the stop is logged either way.
        /// </summary>
        protected override void StopVRA()
        {
            if (!IsVRAStarted)
            {
                return;
            }

            base.StopVRA();
            if (IsDeviceConnected)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }
            TestLog.Add(VRAResources.VRATestStoppedLogMessage+" "+DateTime.Now);
        }
        #endregion
        public bool IsSignalStarted
        {
            get => m_isSignalStarted;
            set => SetProperty(value, ref m_isSignalStarted);
        }
        /// <summary>
        /// A false request is ignored; without an audiometer or on simulated hardware the test
        /// stops instead, otherwise a new signal starts only if none is playing.
        /// </summary>
        protected override void Test(bool test)
        {
            if (!test) { return; }

            if (m_audiometer == null || m_audViewModel.Hardware.Device.IsSimulated)
            {
                StopVRA();
            }
            else
            {
                if (!IsSignalStarted)
                {
                    StartSignal();
                }
            }
        }
        
        /// <summary>
        /// Turns the signal on and uses a one-shot timer to turn it off after StimulusLength, for
        /// example 1.5 s; the guard keeps overlapping stimuli from starting a second timer.
        /// </summary>
        private void StartSignal()
        {
            if(IsSignalStarted) { return; }

            IsSignalStarted = true;

            SignalChannel.IsSignalPresented = true;
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(VROASettings.StimulusLength);

            timer.Start();

            // DispatcherTimer ticks run on the dispatcher thread, so this handler is attached
            // before the first tick can fire.
            timer.Tick += (o, args) =>
                          {
                              timer.Stop();
                              StopSignal();
                          };
            
            // The response window covers the stimulus plus the time allowed for a response.
            m_responseWindow.Interval = TimeSpan.FromSeconds(VROASettings.ResponseWindow+VROASettings.StimulusLength);
            m_responseWindow.Start();
        }
        
        protected override void Stop()
        {
            // The signal is switched off before the base stop runs.
            StopSignal();
            base.Stop();
        }

        protected void StopSignal()
        {
            // Calling this without a running signal has no effect, so the timer tick and Stop can
            // both call it.
            if(!IsSignalStarted) { return; }

            IsSignalStarted = false;

            m_responseWindow.Tick += (o, args) =>
                               {
                                   m_responseWindow.Stop();
                               };

            SignalChannel.IsSignalPresented = false;
        }

        #region Properties

        #endregion

        #region Events

        /// <summary>
        /// Subscribing first unsubscribes, so each wrapper handler is attached at most once however
        /// often this is called.
        /// </summary>
        private void SubscribeVRAEvents(bool subscribe)
        {
            if (subscribe)
            {
                SubscribeVRAEvents(false);
                m_vroaWrapper.VROAEvent += OnVROAEvent;
                m_vroaWrapper.VROAPresentStimulus += OnVROAStimulusPresentEvent;
                m_vroaWrapper.VROAPresentReward += OnVROARewardPresentEvent;
                m_vroaWrapper.VROASaveResults += OnVROASaveResultsEvent;
                m_vroaWrapper.VROAPresentReward2Monitors += OnVROARewardPresent2MonitorsEvent;
            }
            else
            {
                m_vroaWrapper.VROAEvent -= OnVROAEvent;
                m_vroaWrapper.VROAPresentStimulus -= OnVROAStimulusPresentEvent;
                m_vroaWrapper.VROAPresentReward -= OnVROARewardPresentEvent;
                m_vroaWrapper.VROASaveResults -= OnVROASaveResultsEvent;
                m_vroaWrapper.VROAPresentReward2Monitors -= OnVROARewardPresent2MonitorsEvent;
            }
        }
        
        /// <summary>
        /// Runs only while active and not yet connected. On an open failure the events are detached
        /// and a message shown, but the transducer, frequencies and other settings are still
        /// written to the wrapper.
        /// </summary>
        private void NALVROASetup()
        {
            if (IsActive && !m_vroaWrapper.IsOpen)
            {
                SubscribeVRAEvents(true);
                if (!m_vroaWrapper.Open(Configuration.MainWindowHandle, m_portNumber))
                {
                    SubscribeVRAEvents(false);
                    SuiteProps.MessageBox(VRAResources.VRACannotConnectToApp, Resources.Resources.Error, MessageBoxButton.OK);
                }
                UpdateVROATransducerType();
                
                // Every flag is true, so no frequency is marked unavailable.
                var testAvailableFrequencies = new[]
                {
                    true, //250 Hz
                    true, //500 Hz
                    true, //1 kHz
                    true, //1.5 kHz
                    true, //2 kHz
                    true, //3 kHz
                    true, //4 kHz
                    true,
                    true,
                    true,
                    true,
                    true,
                    true,
                    true,
                    true,
                    true
                };

                m_vroaWrapper.AvailableTestFrequencies = testAvailableFrequencies;
                if (VRAPlaylistManager.SelectedPlaylist != null)
                {
                    // Titles are joined with ", ", so videos named Car and Train are sent as "Car,
                    // Train".
                    m_vroaWrapper.RewardsTitles = 
                        string.Join(", ", VRAPlaylistManager.SelectedPlaylist.RewardVideos.Select(item => item.RewardVideoName));
                           
                }
                m_vroaWrapper.PatientStatus = true;
                m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;
            }
        }
        
        private void OnVRAPlaylistManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A new playlist needs a fresh connection so the client gets the new reward titles.
            if (args.PropertyName == nameof(VRAPlaylistManager.SelectedPlaylist))
            {
                ResetWrapper();
            }
        }

        /// <summary>
        /// Ear maps to inserts or headphone by subtype, BC to the bone subtype or plain BC, FF to
        /// FF, and None throws; any other value reaches the final return.
        /// </summary>
        private VROATransducerType ConvertAUDTransducerTypeToVROATransducerType(ITransducer transducer)
        {
            switch (transducer.Type)
            {
                case TransducerType.Ear:
                    if (transducer.SubType == TransducerSubType.Inserts)
                    {
                        return VROATransducerType.Inserts;
                    }

                    return VROATransducerType.Headphone;

                case TransducerType.FF:
                    return VROATransducerType.FF;

                case TransducerType.BC:
                    if (transducer.SubType == TransducerSubType.Oticon)
                    {
                        return VROATransducerType.VROA_TRANSDUCER_BONE_OTICON;
                    }

                    return VROATransducerType.BC;

                case TransducerType.None:
                    throw new Exception("Unable to convert to VROATransducerType");
            }

            return VROATransducerType.VROA_TRANSDUCER_BONE_OTICON;
        }
        
        /// <summary>
        /// Expands the client's log codes by plain text replacement, anywhere in the string.
        /// Tracing "E0F260dB": E0 gives "LEFT F260dB", F2 gives "LEFT 1 kHz @ 60dB", and dB with
        /// audio mode HL gives "LEFT 1 kHz @ 60 dB HL: ".
        /// </summary>
        private string FormatTestLog(string log)
        {
            log = log.Replace("E0", "LEFT ");
            log = log.Replace("E1", "RIGHT ");
            log = log.Replace("E2", "BINAURAL ");
            
            log = log.Replace("Z0", "\U0001F515 ");
            log = log.Replace("Z1", "\u274C ");
            log = log.Replace("Z2", "\u26A0 ");
            log = log.Replace("Z3", "\u2714 ");

            log = log.Replace("F0", "250 Hz @  ");
            log = log.Replace("F1", "500 Hz @ ");
            log = log.Replace("F2", "1 kHz @ ");
            log = log.Replace("F3", "1.5 kHz @ ");
            log = log.Replace("F4", "2 kHz @ ");
            log = log.Replace("F5", "3 kHz @ ");
            log = log.Replace("F6", "4 kHz @ ");
            log = log.Replace("F7", "8 kHz @ ");

            log = log.Replace("dB", $" dB {AudioMode}: ");
            // NL codes are removed, not turned into line breaks.
            log = log.Replace("NL", string.Empty);
            return log;
        }

        /// <summary>
        /// Shows the saved log of the session's VROA data set in a topmost window; nothing opens
        /// without a session, a VROA data set or any log lines.
        /// </summary>
        protected override void ViewLog(ISession session)
        {
            if (session == null) return;
            var dataSet = session.FirstOrDefault(n => n.TestId == TestId.VROA) as VROADataSet;
            if (dataSet == null) return;
            if (dataSet.TestLogData != null && dataSet.TestLogData.Count != 0)
            {
                var log = new StringBuilder();
                foreach (var logLine in dataSet.TestLogData)
                {
                    // Lines are joined with no separator, so any line breaks must already be
                    // inside the stored lines.
                    log.Append(logLine);
                }

                var doc = new FlowDocument();
                var mem = new MemoryStream(Encoding.UTF8.GetBytes(log.ToString()));
                var textRange = new TextRange(doc.ContentStart, doc.ContentEnd);
                // Loading the UTF-8 bytes as plain text fills the flow document shown in the
                // window.
                textRange.Load(mem, DataFormats.Text);
                var logViewer = new Window()
                {
                    Topmost = true,
                    Title = $"{Resources.Resources.LogFileLabel} {session.ToString()}",
                    Content = doc
                };
                logViewer.Show();
            }
        }

        /// <summary>
        /// Order matters: the state is cleared and events detached before closing, then
        /// NALVROASetup reopens and resends settings, but only while active.
        /// </summary>
        protected override void ResetWrapper()
        {
            IsDeviceConnected = false;
            SubscribeVRAEvents(false);
            m_vroaWrapper.Close();
            NALVROASetup();
        }

        protected override void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            switch (agrs.PropertyName)
            {
                // A signal type change refreshes the max levels sent to the client.
                case nameof(ISignalChannel.SignalType):
                    UpdateVROAMaxLevels();
                    break;
                
                // A new output channel resends the transducer type, which also refreshes the max
                // levels.
                case nameof(ISignalChannel.OutputChannel):
                    UpdateVROATransducerType();
                    break;
            }
            base.OnMainChannelPropertyChanged(sender, agrs);
        }
        
        protected override void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only the FFBinaural setting is handled here, matched by its literal name; free
                // field output then forces the ear side to Both.
                case "FFBinaural":
                    if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.FFBinaural)
                    {
                        Earside = Earside.Both;
                    }
                    m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;
                    break;
            }

            base.OnVROASettingsPropertyChanged(sender, e);
        }

        public override void ClearData()
        {
            // Both the curves and the stored test log are cleared; a missing data set or log is
            // skipped.
            DataSet?.Clear();
            DataSet?.TestLogData?.Clear();
        }
        
        #endregion
        
        #region Commands

        public ICommand ClearLogCommand { get; }

        #endregion

        /// <summary>
        /// Start and StopVRA are handled here and return true; PlayVideo plays and then still
        /// passes the command on to the base.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.Start:
                    Test(true);
                    return true;

                case Commands.StopVRA:
                    StopVRA();
                    return true;
                
                case Commands.PlayVideo :
                    PlayVideo();
                    break;
            }
            return base.CommandExecuter(command);
        }

        protected override FrameworkElement GenerateView()
        {
            return new VROATestView(this);
        }
        
        public class VROAData
        {
            public Dictionary<int, AudStatus> States { get; set; } = new Dictionary<int, AudStatus>();
        }
    }
}
