/*
 * Runs a tone decay test on the audiometer. Activate sets up a continuous tone, plus masking where
 * supported, at a start level taken from the tone audiometry threshold for the same ear and
 * frequency. UpdateDataSet loads or creates the session's data: one curve per side, each holding
 * one data point per standard frequency. Start turns the tone on and starts a 100 ms timer. The
 * timer and the patient button events then move a three-state machine (WaitingForPush,
 * WaitingForRelease, WaitingToPresent) and append timed level points to the current point. Stop
 * ends the run and restores the start level.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.ToneDecay;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization;
using Common.ElvaNia.Module.ViewModels.Aud.ToneDecay;
using Seldavex.MvvmTools.Collections;
using Modules.AudBaseModule.ViewModels;
using Modules.AudModule.Views.ToneDecay;
using Modules.AudModule.ViewModels.Tone;

namespace Modules.AudModule.ViewModels.ToneDecay;

internal class ToneDecayTestViewModel : BaseToneTestViewModel
{
    #region Fields

    #region Controllers

    /// <summary>
    /// Created lazily by GraphViewModel. It receives the point chosen by UpdateCurrentDataPoint and
    /// the scrolling StartTime set by the timer.
    /// </summary>
    private Common.ElvaNia.Module.ViewModels.Aud.ToneDecay.ToneDecayGraphViewModel m_graphViewModel;

    #endregion

    #region statistics

    /// <summary>
    /// Level that Stop returns to after a run. The Level setter overwrites it, but SetLevel saves
    /// and restores it, so automatic 5 dB steps during a run leave it unchanged.
    /// </summary>
    private int m_startLevel;

    #endregion

    #region audiometry

    /// <summary>
    /// Mirrors the level of audiometer channel 1. OnMaskingChannelPropertyChanged refreshes it, and
    /// Activate pushes it to the masking channel.
    /// </summary>
    private int m_maskingLevel;

    #endregion

    #region testrelated

    /// <summary>
    /// Current step of the test state machine. The timer and the button handlers read it to decide
    /// what to record, and set it when they move to the next step.
    /// </summary>
    private ToneDecayControlState m_controlState;

    #endregion

    /// <summary>
    /// Point for the tested ear and frequency. Start clears and refills it, and every time point
    /// recorded during a run is appended to it.
    /// </summary>
    private ToneDecayDataPoint m_currentToneDecayDataPoint;

    /// <summary>
    /// Reset by Start. It is set when the patient fails to push within 5 s or releases during a
    /// tone. Once set, a one-minute hold ends the test instead of stepping the level down.
    /// </summary>
    private bool m_hasFailed;

    /// <summary>
    /// Single timer reused across runs. Start and Stop only start and stop it.
    /// </summary>
    private DispatcherTimer m_controlTimer;

    /// <summary>
    /// Time zero of the run. Every recorded Time is the milliseconds elapsed since this moment.
    /// </summary>
    private DateTime m_startTime;
    /// <summary>
    /// Start of the current 5 s wait for a push, or of the 3 s pause before the tone returns.
    /// </summary>
    private DateTime m_waitStartTimer;

    /// <summary>
    /// Moment the button went down. The timer compares it against one minute while in
    /// WaitingForRelease.
    /// </summary>
    private DateTime m_buttonDownTime;

    /// <summary>
    /// Dataset for the session, assigned only by UpdateDataSet. It stays null until that runs while
    /// the view model is active.
    /// </summary>
    private ToneDecayDataSet m_dataSet;

    #endregion

    #region Constructors

    public ToneDecayTestViewModel(IModuleController moduleController, AudViewModel audViewModel)
        : base(TestId.ToneDecay, moduleController, audViewModel)
    {
        // Masking uses the modulated custom signal type.
        CreateMaskingSignalsViewModel(CustomSignalType.Modulated);
    }

    #endregion

    #region Properties

    #region DataSetProperties

    /// <summary>
    /// Contains all the test datasets
    /// </summary>
    protected override IDataSet IDataSet
    {
        get { return m_dataSet; }
    }

    /// <summary>
    /// A new frequency selects a different data point, so the graph is re-pointed to it.
    /// </summary>
    protected override void OnFrequencyChanged()
    {
        UpdateCurrentDataPoint();
    }

    #endregion

    #region GraphProperties

    /// <summary>
    /// Indexed by ear, as returned by Earside.Index(). Index 0 backs LeftDataCurve and index 1
    /// backs RightDataCurve.
    /// </summary>
    private readonly Common.Data.Aud.ToneDecay.ToneDecayCurveData[] m_curveData = new ToneDecayCurveData[NumberOfSides];

    /// <summary>
    /// Every curve gets one data point for each of these frequencies. Start later looks up the
    /// tested frequency with First, which relies on that.
    /// </summary>
    private readonly int[] m_frequencies = AudConstants.Frequencies;

    #region Graph

    public Common.ElvaNia.Module.ViewModels.Aud.ToneDecay.ToneDecayGraphViewModel GraphViewModel
    {
        get { return m_graphViewModel ?? (m_graphViewModel = new ToneDecayGraphViewModel()); }
    }

    public ToneDecayCurveData LeftDataCurve
    {
        get { return m_curveData[0]; }
        set { SetProperty(value, ref m_curveData[0]); }
    }

    public ToneDecayCurveData RightDataCurve
    {
        get { return m_curveData[1]; }
        set { SetProperty(value, ref m_curveData[1]); }
    }

    #endregion

    #endregion

    #region AudiometerProperties

    /// <summary>
    /// The setter writes only the field and raises no notification. It skips the write when the
    /// value equals channel 1's current level, so the field is set only when it would differ from
    /// the hardware.
    /// </summary>
    public int MaskingLevel
    {
        get { return m_maskingLevel; }
        set
        {
            if (m_audiometer.Channels[1].Level == value)
            {
                return;
            }

            m_maskingLevel = value;
        }
    }

    #endregion

    #region TestProperties

    #region Controling

    public ToneDecayControlState ControlState
    {
        get { return m_controlState; }
        set { SetProperty(value, ref m_controlState, nameof(ControlState)); }
    }

    public override bool StartStopActionEnabled
    {
        get { return IsTestActionEnabled; }
    }

    #endregion

    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Returns true for every command it handles, so the base handler sees only the rest.
    /// Frequency, level and masking keys do nothing while a run is active, but F2 and the ear
    /// toggle still work. For example, with ReverseArrows on, LevelUp executes LevelDownCommand.
    /// </summary>
    public override bool CommandExecuter(Commands command)
    {
        switch (command)
        {
            case Commands.F2:
                Test(true);
                return true;
            case Commands.FrequencyUp:
                if (!m_isRunning)
                {
                    FrequencyUpCommand.Execute(null);
                }

                return true;
            case Commands.FrequencyDown:
                if (!m_isRunning)
                {
                    FrequencyDownCommand.Execute(null);
                }

                return true;
            case Commands.LevelUp:

                if (!m_isRunning)
                {
                    if (AudiometryGeneralSettings.ReverseArrows)
                    {
                        LevelDownCommand.Execute(null);
                    }
                    else
                    {
                        LevelUpCommand.Execute(null);
                    }
                }

                return true;
            case Commands.LevelDown:
                if (!m_isRunning)
                {
                    if (AudiometryGeneralSettings.ReverseArrows)
                    {
                        LevelUpCommand.Execute(null);
                    }
                    else
                    {
                        LevelDownCommand.Execute(null);
                    }
                }

                return true;
            case Commands.ToggleEarside:
                SwitchEarsideCommand.Execute(null);
                return true;
            case Commands.FunctionK1:
                if (!m_isRunning)
                {
                    ToggleIsMaskingCommand?.Execute(null);
                }

                return true;
        }

        return base.CommandExecuter(command);
    }

    /// <summary>
    /// Builds the outputs only once, offering FF and AC1. It selects the configured default output
    /// type and falls back to the first available output when that type is not offered.
    /// </summary>
    protected override void SetOutputsViewModel()
    {
        if (m_outputsViewModel == null)
        {
            ObservableCollection<OutputType> availableOutputs = new()
            {
                OutputType.FF,
                OutputType.AC1
            };

            OutputsViewModel = new OutputsViewModel(availableOutputs, m_audViewModel, m_audSettings.GeneralAudSettings.TransducerSettings);

            OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == AudiometryGeneralSettings.DefaultOutputType)
                                                       ?? OutputsViewModel.AvailableOutputs.FirstOrDefault();
        }
    }

    /// <summary>
    /// Activates the ViewModel.
    /// </summary>
    public override void Activate(bool loadDefault = true)
    {
        // A repeated Activate would subscribe the handlers a second time, so an already active
        // instance returns here.
        if (IsActive)
        {
            return;
        }

        // The audiometer is fetched only once. The patient response device is taken from it at the
        // same time.
        if (m_audiometer == null)
        {
            m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();

            if (m_audiometer != null)
            {
                PatientResponse = m_audiometer.PatientResponse;
            }
        }

        // Removed again in Deactivate. It refreshes the current point whenever the ear changes.
        m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;

        // The test works on one ear at a time. Start reads that ear to choose the curve.
        m_audViewModel.EarsideController.MakeSingleEarside();

        using (new SuspendUpdate(m_audiometer))
        {
            base.Activate(loadDefault);

            SetOutputsViewModel();

            this.SetMaskingOutputsViewModel();

            // Both fields are written directly rather than through the Level setter, then the
            // change is announced by hand.
            this.m_startLevel = this.m_level = this.GetLevelFromAudiometryDataset();
            this.OnPropertyChanged(nameof(Level));

            if (m_audiometer != null)
            {
                m_audiometer.AudioMode = AudioMode.HL;
                // Subscribed before the channel properties below are set, so that any change
                // events those assignments raise already reach OnMainChannelPropertyChanged.
                SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;

                SignalChannel.PulseType = PulseType.Continuous;
                SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
                SignalChannel.SignalType = SignalType.Tone;
                SignalChannel.Frequency = m_frequency;
                SignalChannel.Level = Level;
                // The tone stays off until Start presents it.
                SignalChannel.IsSignalPresented = false;

                if (this.IsMaskingSupported)
                {
                    MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
                    MaskingChannel.SignalType = m_maskingSignalType;
                    MaskingChannel.Level = MaskingLevel;
                    MaskingChannel.PulseType = PulseType.Continuous;
                    MaskingChannel.IsSignalPresented = m_isMaskingPresented;
                }

                this.SetPulseTiming();

                m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;

                this.LevelUpCommand.Update();
                this.LevelDownCommand.Update();
            }
        }

        if (m_patientResponse != null)
        {
            m_patientResponse.IsEnabled = true;
        }

        // Picks the point for the current ear and frequency. It stays null if UpdateDataSet has
        // not filled the curves yet.
        UpdateCurrentDataPoint();

        if (m_controlTimer == null)
        {
            // Created stopped; Start starts it. It ticks on the thread that made it, the UI
            // thread, so a tick never runs alongside Stop.
            m_controlTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            m_controlTimer.Tick += ControlTimerHandler;
        }

        // Uses the transducer of the output selected in SetOutputsViewModel.
        m_audViewModel.CheckCalibration(m_outputsViewModel.SelectedOutputViewModel.Transducer);
    }

    public override void Deactivate(bool resetTest)
    {
        // Masking is switched off and any running test is stopped before the channel handlers are
        // detached, so those last changes still flow through them.
        base.Deactivate(resetTest);

        this.IsMaskingPresented = false;

        Stop();

        if (m_audiometer != null)
        {
            this.SignalChannel.PropertyChanged -= this.OnMainChannelPropertyChanged;

            if (this.IsMaskingSupported)
            {
                MaskingChannel.PropertyChanged -= this.OnMaskingChannelPropertyChanged;
            }
        }

        if (m_patientResponse != null)
        {
            m_patientResponse.IsEnabled = false;
        }

        // Silent keys are turned off on leaving only when the settings ask for it.
        if (AudiometryGeneralSettings.AutoDeactivateSilentKeys)
        {
            AudiometryGeneralSettings.UseSilentKeys = false;
        }

        m_audViewModel.PropertyChanged -= OnAudViewModelPropertyChanged;
    }

    /// <summary>
    /// Stops any running test first, so the timer cannot append points to data that is being
    /// cleared.
    /// </summary>
    public override void ClearData()
    {
        Stop();

        m_dataSet?.Clear();
    }

    #region Testing

    /// <summary>
    /// Only a true request acts. It does nothing without an audiometer or while the action is
    /// disabled, and otherwise toggles between Start and Stop.
    /// </summary>
    protected override void StartStop(bool test)
    {
        if (!test)
        {
            return;
        }

        if (m_audiometer == null || !StartStopActionEnabled)
        {
            return;
        }

        using (new SuspendUpdate(m_audiometer))
        {
            if (m_isRunning)
            {
                Stop();
            }
            else
            {
                Start();
            }
        }
    }

    /// <summary>
    /// Start level comes from the tone audiometry threshold for this ear at the current frequency.
    /// The threshold has 2.5 added and is passed to RoundLevel with step 5. DefaultLevel is
    /// returned when no tone audiometry data, no curve for this ear, or no threshold at this
    /// frequency exists.
    /// </summary>
    private int GetLevelFromAudiometryDataset()
    {
        if (m_audViewModel != null)
        {
            var toneAudiometry =
                m_audViewModel.Tests.Where(x => x.TestId == TestId.ToneAudiometry).FirstOrDefault() as
                    AudiometryTestViewModel;

            if (toneAudiometry.DataSet.HasData)
            {
                var curvedata = toneAudiometry.DataSet.Data
                    .Where(x => x.Earside == this.Earside).FirstOrDefault();

                if (curvedata?.Collection == null)
                {
                    return AudiometryGeneralSettings.DefaultLevel;
                }

                var level = curvedata.FindLevel(m_frequency);

                if (level != null)
                {
                    return RoundLevel((double)level + 2.5, SignalChannel, 5);
                }

                return AudiometryGeneralSettings.DefaultLevel;
            }
        }

        return AudiometryGeneralSettings.DefaultLevel;
    }

    /// <summary>
    /// this is the threshold data, in the selected frequency and ear
    /// </summary>
    private void UpdateCurrentDataPoint()
    {
        // The null-conditional lets this run before UpdateDataSet creates the curves. In that case
        // the point and the graph's DataPoint both become null.
        m_currentToneDecayDataPoint = m_curveData[m_audViewModel.Earside.Index()]?.FirstOrDefault(n => n.Frequency == this.Frequency);
        GraphViewModel.DataPoint = m_currentToneDecayDataPoint;
    }

    /// <summary>
    /// Does nothing while inactive. A null session falls back to the Aud module's session, and the
    /// method returns when none exists.
    /// </summary>
    public override void UpdateDataSet(ISession session)
    {
        if (!IsActive)
        {
            return;
        }

        if (session == null)
        {
            session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
        }

        if (session == null)
        {
            return;
        }

        // No tone decay dataset exists yet, so a new one is built and added to the session. It
        // gets one curve per side, each holding an empty point for every standard frequency.
        if (session.FirstOrDefault(n => n.TestId == TestId.ToneDecay) is not ToneDecayDataSet dataset)
        {
            m_dataSet = new ToneDecayDataSet();

            for (int i = 0; i < NumberOfSides; i++)
            {
                m_curveData[i] = m_dataSet.CreateCurve();

                m_curveData[i].Earside = i.ToEarside();
                m_dataSet.Add(m_curveData[i]);

                foreach (int frequency in m_frequencies)
                {
                    m_curveData[i].Add(new ToneDecayDataPoint { Frequency = frequency });
                }
            }

            session.Add(m_dataSet);
        }
        else
        {
            // An existing dataset is reused. Curves missing for a side and points missing for a
            // frequency are added, so afterwards each side has a complete curve, just as in the
            // new-dataset branch.
            m_dataSet = dataset;

            for (int i = 0; i < NumberOfSides; i++)
            {
                m_curveData[i] = m_dataSet.FirstOrDefault(n => n.Earside == i.ToEarside());
                if (m_curveData[i] == null)
                    m_dataSet.Add(m_curveData[i] = m_dataSet.CreateCurve());

                m_curveData[i].Earside = i.ToEarside();

                foreach (int frequency in m_frequencies)
                {
                    if (!m_curveData[i].Any(n => n.Frequency == frequency))
                    {
                        m_curveData[i].Add(new ToneDecayDataPoint { Frequency = frequency });
                    }
                }
            }
        }

        // The curves may have been replaced, so the current point and graph are chosen again.
        UpdateCurrentDataPoint();
    }

    private void Start()
    {
        if (m_isRunning)
        {
            return;
        }

        // The run is marked started first, so a repeated Start returns early.
        this.IsRunning = true;

        SignalChannel.IsSignalPresented = true;

        ControlState = ToneDecayControlState.WaitingForPush;

        // Time zero for this run. The control timer measures every point's Time from here.
        m_startTime = DateTime.Now;

        // reset test logic
        m_hasFailed = false;

        m_waitStartTimer = DateTime.Now;

        SetLevel(m_level);

        // Ticks every 100 ms until Stop.
        m_controlTimer.Start();

        // Empties the point chosen for the current ear and frequency before the run refills it.
        m_currentToneDecayDataPoint.Clear();

        // Passes Earside.Left as the default to SingleOrDefault and uses the result's index to
        // pick the curve.
        int earsidetested = m_audViewModel.Earside.SingleOrDefault(Earside.Left).Index();

        this.m_currentToneDecayDataPoint = m_curveData[earsidetested]
            .First(n => n.Frequency == m_frequency);

        m_curveData[earsidetested].TransducerData = new TransducerData(m_outputsViewModel.Transducer, earsidetested.ToEarside());

        // Resets the graph window to the start of the run. The timer scrolls it forward from
        // there.
        GraphViewModel.StartTime = 0;

        m_currentToneDecayDataPoint.Status = AudStatus.Normal;

        // Clears any earlier result. The level is written again only when the test ends in the
        // timer.
        m_currentToneDecayDataPoint.Level = null;

        // The run opens with two points at time 0 at the start level, with the tone on.
        m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint { Level = m_level, Time = 0, IsSignalPresented = true });
        m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint { Level = m_level, Time = 0, IsSignalPresented = true });

        // Removing before adding leaves exactly one subscription, even if an earlier run left the
        // handler attached.
        m_patientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
        m_patientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
    }

    /// <summary>
    /// stops the playing signal
    /// </summary>
    protected override void Stop()
    {
        if (!m_isRunning)
        {
            return;
        }

        this.IsRunning = false;

        SignalChannel.IsSignalPresented = false;

        // Stopping the timer and detaching the button handler together mean no further points are
        // appended after Stop.
        m_controlTimer.Stop();

        m_patientResponse.PropertyChanged -= this.OnPatientResponsePropertyChanged;

        // Returns the hardware to the level the run began from. SetLevel keeps m_startLevel
        // unchanged.
        SetLevel(m_startLevel);
    }

    /// <summary>
    /// sets the specific level depending on parameters
    /// </summary>
    /// <param name="level"></param>
    private void SetLevel(int level)
    {
        int startLevel = m_startLevel;
        Level = level;
        m_startLevel = startLevel;
    }

    /// <summary>
    /// Setting a new value directly, for example from the UI, also makes it the new start level.
    /// Setting the current value returns early and changes nothing.
    /// </summary>
    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            if (value == m_level)
            {
                return;
            }

            base.Level = value;

            this.m_startLevel = this.Level;
        }
    }

    /// <summary>
    /// Runs every 100 ms while a test is active. Each tick first stretches the last point's Time to
    /// the current elapsed time, then acts on the current state.
    /// </summary>
    private void ControlTimerHandler(object sender, EventArgs args)
    {
        ToneDecayTimePoint lastDataPoint = this.m_currentToneDecayDataPoint.LastOrDefault();

        if (lastDataPoint == null)
        {
            return;
        }

        lastDataPoint.Time = (int)(DateTime.Now - m_startTime).TotalMilliseconds;

        // Scrolls the graph. On each tick where the elapsed seconds exceed StopTime minus 5,
        // StartTime moves forward 5 s; for example, with StopTime 30, a point at 25.1 s advances
        // it.
        if (lastDataPoint.Time / 1000.0 > GraphViewModel.StopTime - 5)
        {
            GraphViewModel.StartTime += 5;
        }

        switch (m_controlState)
        {
            case ToneDecayControlState.WaitingForPush:
                // No push within 5 s of the tone appearing counts as a failure. The level rises 5
                // dB and the wait restarts, so with no push a 40 dB start reaches 45 dB after 5 s
                // and 50 dB after 10 s.
                if ((DateTime.Now - m_waitStartTimer).Seconds >= 5)
                {
                    m_hasFailed = true;
                    int pushTime = (int)(DateTime.Now - m_startTime).TotalMilliseconds;

                    // pretend we pushed
                    m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                    {
                        Level = m_level,
                        Time = pushTime,
                        IsSignalPresented = true
                    });

                    // increment level
                    this.SetLevel(this.m_level + 5);

                    // pretend we released the button
                    m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                    {
                        Level = m_level,
                        Time = pushTime,
                        IsSignalPresented = true
                    });

                    // turn signal on 
                    m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                    {
                        Level = m_level,
                        Time = pushTime,
                        IsSignalPresented = true
                    });

                    // Restarting the wait gives the patient another 5 s at the new level.
                    m_waitStartTimer = DateTime.Now;
                }
                break;

            case ToneDecayControlState.WaitingForRelease:
                // The patient has held the button for one minute at this level.
                if ((DateTime.Now - m_buttonDownTime).Minutes >= 1)
                {
                    // After any earlier failure, a one-minute hold ends the test. The current
                    // level is stored as the point's result.
                    if (m_hasFailed)
                    {
                        // stop test
                        m_currentToneDecayDataPoint.Level = this.m_level;
                        m_currentToneDecayDataPoint.Frequency = this.Frequency;
                        Stop();
                    }
                    else
                    {
                        // A one-minute hold with no earlier failure lowers the level 5 dB. The
                        // tone then pauses for 3 s before it is presented again.
                        int releaseTime = (int)(DateTime.Now - m_startTime).TotalMilliseconds;

                        m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                        {
                            Level = m_level,
                            Time = releaseTime,
                            IsSignalPresented = true
                        });

                        this.SetLevel(this.m_level - 5);

                        m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                        {
                            Level = m_level,
                            Time = releaseTime,
                            IsSignalPresented = false
                        });

                        m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                        {
                            Level = m_level,
                            Time = releaseTime,
                            IsSignalPresented = false
                        });

                        // switch test state
                        ControlState = ToneDecayControlState.WaitingToPresent;
                        SignalChannel.IsSignalPresented = false;

                        m_waitStartTimer = DateTime.Now;
                    }
                }
                break;

            case ToneDecayControlState.WaitingToPresent:
                // After a 3 s pause the tone returns only if the button is up. While the button is
                // still held, this check repeats on every tick.
                if ((DateTime.Now - m_waitStartTimer).Seconds >= 3)
                {
                    if (!m_patientResponse.IsPushed)
                    {
                        m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                        {
                            Level = m_level,
                            Time = (int)(DateTime.Now - m_startTime).TotalMilliseconds,
                            IsSignalPresented = true
                        });
                        m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                        {
                            Level = m_level,
                            Time = (int)(DateTime.Now - m_startTime).TotalMilliseconds,
                            IsSignalPresented = true
                        });

                        // switch test state
                        ControlState = ToneDecayControlState.WaitingForPush;

                        SignalChannel.IsSignalPresented = true;

                        m_waitStartTimer = DateTime.Now;
                    }
                }
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Only a press during WaitingForPush is recorded. It starts the one-minute hold in
    /// WaitingForRelease. Presses in the other two states are ignored.
    /// </summary>
    public void PatientResponseDown()
    {
        switch (m_controlState)
        {
            case ToneDecayControlState.WaitingForPush:
                m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                {
                    Level = m_level,
                    Time = (int)(DateTime.Now - m_startTime).TotalMilliseconds,
                    IsButtonDown = true,
                    IsSignalPresented = true
                });
                m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                {
                    Level = m_level,
                    Time = (int)(DateTime.Now - m_startTime).TotalMilliseconds,
                    IsButtonDown = true,
                    IsSignalPresented = true
                });

                ControlState = ToneDecayControlState.WaitingForRelease;

                m_buttonDownTime = DateTime.Now;
                break;

            default:
                throw new ArgumentOutOfRangeException();

            case ToneDecayControlState.WaitingForRelease:
            case ToneDecayControlState.WaitingToPresent:
                break;
        }
    }

    /// <summary>
    /// A release while the tone is held counts as a failure. The tone stops, the level rises 5 dB,
    /// and after a 3 s pause the tone returns at the new level. Releases in other states are
    /// ignored.
    /// </summary>
    public void PatientResponseUp()
    {
        if (!m_isRunning)
        {
            return;
        }

        switch (m_controlState)
        {
            case ToneDecayControlState.WaitingForRelease:
                int releaseTime = (int)(DateTime.Now - m_startTime).TotalMilliseconds;

                m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                {
                    Level = m_level,
                    Time = releaseTime,
                    IsSignalPresented = true
                });

                SignalChannel.IsSignalPresented = false;

                // Step up 5 dB.
                this.SetLevel(this.m_level + 5);

                m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                {
                    Level = m_level,
                    Time = releaseTime,
                    IsSignalPresented = false
                });
                m_currentToneDecayDataPoint.Add(new ToneDecayTimePoint
                {
                    Level = m_level,
                    Time = releaseTime,
                    IsSignalPresented = false
                });

                // switch test state
                ControlState = ToneDecayControlState.WaitingToPresent;

                m_waitStartTimer = DateTime.Now;
                m_hasFailed = true;
                break;

            default:
                throw new ArgumentOutOfRangeException();

            case ToneDecayControlState.WaitingForPush:
            case ToneDecayControlState.WaitingToPresent:
                break;
        }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// The ear is read by name here. Changing it re-points the graph to the point for the new ear.
    /// </summary>
    private void OnAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        if (propertyChangedEventArgs.PropertyName == "Earside")
        {
            UpdateCurrentDataPoint();
        }
    }

    /// <summary>
    /// Attached only between Start and Stop, so button changes reach the state machine only during
    /// a run.
    /// </summary>
    private void OnPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        if (propertyChangedEventArgs.PropertyName == nameof(IPatientResponse.IsPushed))
        {
            if (m_patientResponse.IsPushed)
            {
                this.PatientResponseDown();
            }
            else
            {
                this.PatientResponseUp();
            }
        }
    }

    /// <summary>
    /// Copies the hardware masking state into the fields. A notification is raised only when the
    /// value actually changed.
    /// </summary>
    private void OnMaskingChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case "Level":
                m_maskingLevel = (int)m_audiometer.Channels[1].Level;
                this.OnPropertyChanged("MaskingLevel");
                break;
            case "IsSignalPresented":
                if (m_isMaskingPresented != m_audiometer.Channels[1].IsSignalPresented)
                {
                    m_isMaskingPresented = m_audiometer.Channels[1].IsSignalPresented;
                    this.OnPropertyChanged(nameof(this.IsMaskingPresented));
                }

                break;
            case "SignalType":
                if (m_maskingSignalType != m_audiometer.Channels[1].SignalType)
                {
                    m_maskingSignalType = m_audiometer.Channels[1].SignalType;
                    this.OnPropertyChanged(nameof(this.MaskingSignalType));
                }

                break;
        }
    }

    private void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        switch (propertyChangedEventArgs.PropertyName)
        {
            // Level changes coming back from the hardware go through SetLevel. This keeps the
            // run's automatic steps from altering the level Stop restores.
            case nameof(ISignalChannel.Level):
                this.SetLevel((int)SignalChannel.Level);
                this.LevelUpCommand.Update();
                this.LevelDownCommand.Update();
                break;
            // A new frequency on the channel reloads the start level from the audiometry threshold
            // for that frequency.
            case nameof(ISignalChannel.Frequency):
                this.m_frequency = SignalChannel.Frequency;
                this.OnPropertyChanged(nameof(this.Frequency));
                this.m_startLevel = this.m_level = this.GetLevelFromAudiometryDataset();
                this.OnPropertyChanged(nameof(this.Level));
                break;
            case nameof(ISignalChannel.MaxLevel):
                this.LevelUpCommand.Update();
                break;
            case nameof(ISignalChannel.MinLevel):
                this.LevelDownCommand.Update();
                break;
            // A new output channel also reloads the start level from the audiometry data.
            case nameof(ISignalChannel.OutputChannel):
                this.m_startLevel = this.m_level = this.GetLevelFromAudiometryDataset();
                this.OnPropertyChanged(nameof(this.Level));
                break;
        }
    }

    #endregion

    #region View Related

    /// <summary>
    /// This test adds no side panels.
    /// </summary>
    protected override void CreateSidePanels()
    {
    }

    protected override FrameworkElement GenerateView()
    {
        return new ToneDecayView(this);
    }

    #endregion

    #endregion
}
