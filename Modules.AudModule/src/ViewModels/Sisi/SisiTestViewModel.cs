/*
 * Runs a timed tone test on an audiometer. While a run is active, a one-shot timer alternates the
 * signal channel's input gain between a base value and that base plus SisiLevel. Patient response
 * pushes within one second of each rise are counted on the data point for the current ear and
 * frequency. Start and Stop bracket a run: they reset the point's counts, attach or detach the
 * response handler and restore the base gain, while the timer callback drives the Waiting/Present
 * cycle. Activate creates the timer, obtains the audiometer and configures both channels, and
 * UpdateDataSet fills the per-ear curves that Start reads. Masking can follow the main level
 * through a stored level difference.
 */
using Modules.AudBaseModule.ViewModels;

namespace Modules.AudModule.ViewModels.Sisi
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using Common.Config.TestSettings.Aud;
  using Common.Config.TestSettings.Common;
  using Common.Data.Aud.Common;
  using Common.Data.Aud.Sisi;
  using Common.Data.Common;
  using Common.Data.Helpers;
  using Common.Interfaces.Core.Aud;
  using Common.Interfaces.Core.Common;
  using Common.Interfaces.Data;
  using Common.Interfaces.Enums;
  using Common.Interfaces.ModuleInterface;
  using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
  using Seldavex.MvvmTools.Collections;
  using Seldavex.MvvmTools.Helpers.Implementations;

  internal class SisiTestViewModel : BaseToneTestViewModel, IAudiometryTestViewModel
  {
    #region Constants
    /// <summary>
    /// Duration in milliseconds of each raised-gain presentation; ControlTimerHandler schedules it
    /// when entering Present.
    /// </summary>
    private const int c_TimerWaitPeriod = 300;
    /// <summary>
    /// Base gap in milliseconds before the next presentation. After each presentation a random
    /// 0–999 ms is added, so gaps run 4000–4999 ms, while Start uses exactly 4000 ms for the first
    /// one.
    /// </summary>
    private const int c_TimerPresentPeriod = 4000;
    /// <summary>
    /// A run stops in the Present branch once PresentationCount reaches this value.
    /// </summary>
    private const int c_repeatMax = 500;
    #endregion

    #region Fields

    #region Private
    /// <summary>
    /// Passes requested main levels to channel 0 through UpdateLevel, with an interval of 100.
    /// </summary>
    private readonly IntervalUpdater<double> m_levelUpdater;

    /// <summary>
    /// Passes requested masking levels to channel 1 through UpdateMaskingLevel, with an interval of
    /// 100.
    /// </summary>
    private readonly IntervalUpdater<double> m_maskingLevelUpdater;
    /// <summary>
    /// Lazily filled audiogram graphs: slot 0 left, 1 right, 2 both.
    /// </summary>
    private readonly AudiogramGraphViewModel[] m_audiogramGraphViewModel = new AudiogramGraphViewModel[3];
    /// <summary>
    /// Channel 0 level minus channel 1 level, recorded when MaskingLevel is set; used to move
    /// masking along with the main level while the level lock is on.
    /// </summary>
    private int m_desiredLevelDifference;
    private int m_maskingLevel;
    private SisiDataSet m_dataSet;
    private bool m_isRunning;
    /// <summary>
    /// Copied from m_level at Start and written to the data point as its level.
    /// </summary>
    private int m_testLevel; // Level used in Test
    /// <summary>
    /// System.Threading timer created disabled in Activate. Each schedule uses Change with a period
    /// of -1, so it fires once and never repeats on its own.
    /// </summary>
    private Timer m_controlTimer;
    private Random m_random;
    /// <summary>
    /// Per-ear curves indexed by ear side, filled by UpdateDataSet and read by Start and the
    /// Left/Right properties.
    /// </summary>
    private readonly SisiCurveData[] m_curveData = new SisiCurveData[NumberOfSides];
    /// <summary>
    /// Point for the ear and frequency of the current run; the timer callback raises its
    /// presentation count and the response handler raises its detection count.
    /// </summary>
    private SisiDataPoint m_currentSisiDataPoint;
    /// <summary>
    /// Start of the current response window; reset to DateTime.MinValue after a counted push so
    /// further pushes in the same window are ignored.
    /// </summary>
    private DateTime m_presentTime;
    private readonly int[] m_frequencies = AudConstants.Frequencies;
    /// <summary>
    /// Gain the tone holds between presentations and after Stop.
    /// </summary>
    private readonly int m_baseInputGain = -5;
    private int m_sisiLevel = 1;
    private SisiControlState m_controlState;
    private bool m_sisiIsPresented;

    #endregion

    #endregion

    #region Constructors and Destructors

    #region Public
    public SisiTestViewModel(IModuleController moduleController, AudViewModel audViewModel)
      : base(TestId.Sisi, moduleController, audViewModel)
    {
      m_levelUpdater = new IntervalUpdater<double>() { UpdateAction = UpdateLevel, Interval = 100 };
      m_maskingLevelUpdater = new IntervalUpdater<double>() { UpdateAction = UpdateMaskingLevel, Interval = 100 };
      CreateMaskingSignalsViewModel(CustomSignalType.Noise);
    }
    #endregion

    #endregion

    #region Properties

    #region Implementation of ITest

    #region Overrides of BaseTestViewModel
    protected override IDataSet IDataSet
    {
      get
      {
        return m_dataSet;
      }
    }
    #endregion
    #endregion
    #endregion

    #region Methods

    #region Private
    /// <summary>
    /// Runs on a thread-pool thread each time the one-shot timer fires and advances the state
    /// machine; returns at once when m_isRunning is false, so a callback arriving after Stop does
    /// nothing.
    /// </summary>
    private void ControlTimerHandler(Object state)
    {
      if (!m_isRunning)
      {
        return;
      }

      switch (m_controlState)
      {
        // The Waiting state ends with the increment: gain rises to base + SisiLevel for
        // c_TimerWaitPeriod (300 ms), and the one-second response window opens at m_presentTime.
        case SisiControlState.Waiting:
          SisiIsPresented = true;
          ControlState = SisiControlState.Present;
          m_presentTime = DateTime.Now;
          // Counted as the gain rises, so the first presentation gives a count of 1.
          m_currentSisiDataPoint.PresentationCount++;
          SignalChannel.InputGain = m_baseInputGain + m_sisiLevel;
          m_controlTimer.Change(c_TimerWaitPeriod, -1);
          break;

        case SisiControlState.Present:
          SisiIsPresented = false;
          // Checked as each presentation ends: with c_repeatMax 500, the 500th presentation stops
          // the run instead of scheduling another wait.
          if (m_currentSisiDataPoint.PresentationCount == c_repeatMax)
          {
            Stop();
            break;
          }

          ControlState = SisiControlState.Waiting;
          // Between presentations the tone is held at the base, so with base -5 and SisiLevel 1
          // the gain alternates between -5 and -4.
          SignalChannel.InputGain = m_baseInputGain;
          // Random.Next(1000) yields 0 to 999, so a draw of 437 schedules the next presentation
          // after 4437 ms.
          m_controlTimer.Change(c_TimerPresentPeriod + m_random.Next(1000), -1);
          break;

        // This class itself only sets Waiting and Present; an Ending state simply stops the run.
        case SisiControlState.Ending:
          Stop();
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }
    /// <summary>
    /// Attached only while a run is active: Start adds it and Stop removes it.
    /// </summary>
    private void OnPatientResponsePropertyChanged(
      object sender,
      PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case "IsPushed":
          // Only a press counts, and only while a window is open; MinValue marks that no window is
          // open.
          if (m_patientResponse.IsPushed && m_presentTime != DateTime.MinValue)
          {
            // Example: a push 0.8 s after the rise counts, while one at 1.2 s is ignored.
            if (DateTime.Now.Subtract(m_presentTime) < new TimeSpan(0, 0, 1))
            {
              // Push was in time to count;
              m_presentTime = DateTime.MinValue;
              m_currentSisiDataPoint.DetectionCount++;
            }
          }


          break;
      }
    }
    /// <summary>
    /// Mirrors masking channel changes into this view model's fields and notifications; does
    /// nothing when masking isn't supported.
    /// </summary>
    private void OnMaskingChannelPropertyChanged(
      object sender,
      PropertyChangedEventArgs args)
    {
      if (!IsMaskingSupported)
      {
        return;
      }

      switch (args.PropertyName)
      {
        case "Level":
          {
            // The channel level is truncated to an int.
            m_maskingLevel = (int)MaskingChannel.Level;
            OnPropertyChanged("MaskingLevel");
          }

          break;

        case "IsSignalPresented":
          {
            if (m_isMaskingPresented == MaskingChannel.IsSignalPresented)
            {
              return;
            }

            m_isMaskingPresented = MaskingChannel.IsSignalPresented;
            OnPropertyChanged("IsMaskingPresented");
          }

          break;

        case "SignalType":
          {
            // Ignore these events if we are changing the masking signals as that puts the system
            // and us out of step.
            if (m_maskingSignalType == MaskingChannel.SignalType)
            {
              return;
            }

            m_maskingSignalType = MaskingChannel.SignalType;
            OnPropertyChanged("MaskingSignalType");
          }

          break;

        // Limits changed, so the Level2 commands re-check whether they can run.
        case "MaxLevel":
          Level2UpCommand.Update();
          break;

        case "MinLevel":
          Level2DownCommand.Update();
          break;
      }
    }
    /// <summary>
    /// Mirrors main channel changes; attached in Activate and detached in Deactivate.
    /// </summary>
    private void OnMainChannelPropertyChanged(
      object sender,
      PropertyChangedEventArgs propertyChangedEventArgs)
    {
      // Check what changed and action it
      switch (propertyChangedEventArgs.PropertyName)
      {
        case "Level":
          {
            m_level = (int)SignalChannel.Level;

            LevelUpCommand.Update();
            LevelDownCommand.Update();

            // With the level lock on, masking follows the main level: channel 0 at 70 with a
            // stored difference of 20 sets channel 1 to 50.
            if (IsLevelLocked)
            {
              UpdateMaskingLevel(m_audiometer.Channels[0].Level - m_desiredLevelDifference);
            }

            OnPropertyChanged("Level");
          }

          break;

        case "Frequency":
          {
            // A frequency change stops any run, because the current data point was chosen for the
            // old frequency.
            Stop();
            m_frequency = SignalChannel.Frequency;
            OnPropertyChanged("Frequency");
          }

          break;

        case "MaxLevel":
          LevelUpCommand.Update();
          break;
        case "MinLevel":
          LevelDownCommand.Update();
          break;
      }
    }

    /// <summary>
    /// Finds the curve for an ear side under the current threshold type. When none matches and
    /// create is true, it builds one from the signal channel and selected output and adds it; with
    /// create false it returns null instead.
    /// </summary>
    public SisiCurveData GetCurrentAudiometryCurve(
      Earside earside,
      bool create = true)
    {
      SisiCurveData curve;
      // Threshold curves are also matched on transducer and aided flag; other threshold types only on
      // ear and threshold type.
      if (m_thresholdType == ThresholdType.Threshold)
      {
        curve = m_dataSet.FirstOrDefault(
          n =>

            n.Earside == earside
            && ((n.TransducerData?.Transducer == m_outputsViewModel.SelectedOutputViewModel.Transducer && n.ThresholdType == m_thresholdType)
                && n.IsAided == m_isAided));
      }
      else
      {
        curve = m_dataSet.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == m_thresholdType);
      }

      if (curve == null && create)
      {
        curve = m_dataSet.CreateCurve(earside);
        curve.Signal = SignalChannel.SignalType;
        curve.IsPulsed = SignalChannel.PulseType.IsPulsed();
        curve.ThresholdType = m_thresholdType;
        curve.TransducerData = new TransducerData(m_outputsViewModel.SelectedOutputViewModel.Transducer, earside);
        curve.IsAided = m_isAided;
        m_dataSet.Add(curve);
      }

      return curve;
    }

    /// <summary>
    /// Ignored if already running, which keeps the response handler from being attached twice.
    /// </summary>
    private void Start()
    {
      if (m_isRunning)
      {
        return;
      }

      IsRunning = true;
      SignalChannel.IsSignalPresented = true;
      ControlState = SisiControlState.Waiting;
      // The first presentation comes 4000 ms after start, without the random extra.
      m_controlTimer.Change(c_TimerPresentPeriod, -1);

      m_testLevel = m_level;

      // UpdateDataSet must already have filled m_curveData for this ear.
      var curve = m_curveData[Earside.Index()];
      // A cached curve can be missing from the data set, for example after ClearData empties it,
      // so it is added back here.
      if (!m_dataSet.Contains(curve))
      {
        m_dataSet.Add(curve);
      }

      // First throws if the curve has no point at the current frequency; UpdateDataSet adds a
      // point for every frequency in m_frequencies.
      m_currentSisiDataPoint = curve.First(n => n.Frequency == m_frequency);
      curve.TransducerData = new TransducerData(m_outputsViewModel.SelectedOutputViewModel.Transducer, Earside);
      m_currentSisiDataPoint.Level = m_testLevel;
      // A new run discards the point's previous counts.
      m_currentSisiDataPoint.DetectionCount = 0;
      m_currentSisiDataPoint.PresentationCount = 0;
      m_patientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
    }

    /// <summary>
    /// Ignored when not running. Otherwise it hides the tone, restores the base gain and stops
    /// counting pushes; the timer is left as is, and its next callback returns because m_isRunning
    /// is false.
    /// </summary>
    protected override void Stop()
    {
      if (!m_isRunning)
      {
        return;
      }

      IsRunning = false;
      SisiIsPresented = false;
      SignalChannel.IsSignalPresented = false;
      SignalChannel.InputGain = m_baseInputGain;
      m_patientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
    }
    #endregion

    #region Public
    /// <summary>
    /// Binds to the session's Sisi data set, falling back to the Aud module session when session is
    /// null; with no session nothing changes.
    /// </summary>
    public override void UpdateDataSet(ISession session)
    {
      if (session == null)
      {
        session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
      }

      if (session == null)
      {
        return;
      }

      m_dataSet = session.FirstOrDefault(n => n.TestId == TestId.Sisi) as SisiDataSet;
      // New data set: each side gets a curve with an empty point for every frequency, and only the
      // data set is added to the session; Start adds a curve to the data set when it is not
      // already there.
      if (m_dataSet == null)
      {
        m_dataSet = new SisiDataSet();

        for (var i = 0; i < NumberOfSides; i++)
        {
          m_curveData[i] = m_dataSet.CreateCurve(i.ToEarside());
          foreach (var frequency in m_frequencies)
          {
            m_curveData[i].Add(new SisiDataPoint { Frequency = frequency });
          }
        }

        session.Add(m_dataSet);
      }
      else
      {
        // Existing data set: reuse each side's curve or create one, and add points for any
        // frequencies it lacks.
        for (var i = 0; i < NumberOfSides; i++)
        {
          m_curveData[i] = m_dataSet.FirstOrDefault(n => n.Earside == i.ToEarside()) ?? m_dataSet.CreateCurve(i.ToEarside());
          foreach (var frequency in m_frequencies)
          {
            if (!m_curveData[i].Any(n => n.Frequency == frequency))
            {
              m_curveData[i].Add(new SisiDataPoint { Frequency = frequency });
            }
          }
        }
      }
    }
    #region Private
    /// <summary>
    /// Level changes are blocked during a run and once channel 0 reaches the signal channel's
    /// maximum.
    /// </summary>
    private bool CanLevelUp()
    {
      return !m_isRunning && m_audiometer != null && m_audiometer.Channels[0].Level < SignalChannel.MaxLevel;
    }

    private bool CanLevelDown()
    {
      return !m_isRunning && m_audiometer != null && m_audiometer.Channels[0].Level > SignalChannel.MinLevel;
    }

    /// <summary>
    /// The units argument is ignored and 5 is always passed.
    /// </summary>
    protected override int RoundLevel(double value, double min, double max, int? units = null)
    {
      return base.RoundLevel(value, min, max, 5);
    }

    private void MaskingLevelUp()
    {
      if (!CanMaskingLevelUp())
      {
        return;
      }

      // Steps the masking level by 5 and rounds it through RoundLevel against the masking channel.
      MaskingLevel = RoundLevel(m_maskingLevel + 5, MaskingChannel);
    }

    private bool CanMaskingLevelUp()
    {
      return !m_isRunning && m_audiometer != null && m_audiometer.Channels[1].Level < MaskingChannel.MaxLevel;
    }

    private bool CanMaskingLevelDown()
    {
      return !m_isRunning && m_audiometer != null && m_audiometer.Channels[1].Level > MaskingChannel.MinLevel;
    }

    private void MaskingLevelDown()
    {
      if (!CanMaskingLevelDown())
      {
        return;
      }

      MaskingLevel = RoundLevel(m_maskingLevel - 5, MaskingChannel);
    }

    private void UpdateLevel(double level)
    {
      if (m_audiometer == null)
      {
        return;
      }

      m_audiometer.Channels[0].Level = level;
    }

    /// <summary>
    /// Writes channel 1 directly; it is reached from the masking updater and from the level-lock
    /// path in OnMainChannelPropertyChanged.
    /// </summary>
    private void UpdateMaskingLevel(double value)
    {
      m_audiometer.Channels[1].Level = value;
    }

    /// <summary>
    /// Returns true for commands handled here and hands all others to the base class.
    /// </summary>
    public override bool CommandExecuter(Commands command)
    {
      switch (command)
      {
        case Commands.Test:
          Test(true);
          return true;

        case Commands.FrequencyUp:
          FrequencyUpCommand.Execute(null);
          return true;

        case Commands.FrequencyDown:
          FrequencyDownCommand.Execute(null);
          return true;

        case Commands.LevelUp:
          // With ReverseArrows set, the up and down commands are swapped.
          if (AudiometryGeneralSettings.ReverseArrows)
          {
            LevelDownCommand.Execute(null);
          }
          else
          {
            LevelUpCommand.Execute(null);
          }

          return true;

        case Commands.LevelDown:
          if (AudiometryGeneralSettings.ReverseArrows)
          {
            LevelUpCommand.Execute(null);
          }
          else
          {
            LevelDownCommand.Execute(null);
          }

          return true;
        case Commands.ToggleShowBananaCurve:
          AudSettings.AudiometryViewSettings.ShowSpeechBanana = !AudSettings.AudiometryViewSettings.ShowSpeechBanana;
          return true;
        case Commands.ToggleShowPhonemes:
          AudSettings.AudiometryViewSettings.ShowSpeechPhonemes = !AudSettings.AudiometryViewSettings.ShowSpeechPhonemes;
          return true;
        case Commands.ToggleShowHearingLossLevel:
          AudSettings.AudiometryViewSettings.ShowHearingLoss = !AudSettings.AudiometryViewSettings.ShowHearingLoss;
          return true;
        case Commands.ToggleIsMasking:
          ToggleIsMaskingCommand?.Execute(null);
          return true;
        case Commands.ToggleEarside:
          SwitchEarsideCommand.Execute(null);
          return true;
        default:
          return base.CommandExecuter(command);
      }
    }

    /// <summary>
    /// Builds the outputs only once, offering AC1 and FF. It selects the configured default output
    /// type, or the first output if that type isn't offered.
    /// </summary>
    protected override void SetOutputsViewModel()
    {
      if (m_outputsViewModel == null)
      {
        var outputs = new ObservableCollection<OutputType> { OutputType.AC1, OutputType.FF };
        OutputsViewModel = new OutputsViewModel(outputs, m_audViewModel, m_audSettings.GeneralAudSettings.TransducerSettings);
        OutputsViewModel.SelectedOutputViewModel = OutputsViewModel.AvailableOutputs.FirstOrDefault(
          n => n.OutputType == AudiometryGeneralSettings.DefaultOutputType)
                                                   ?? OutputsViewModel.AvailableOutputs.FirstOrDefault();
      }
    }

    /// <summary>
    /// Does nothing if already active. Otherwise it creates the timer once in a disabled state and
    /// gets the audiometer and its patient response on first use. It then sets up a continuous tone
    /// at base input gain that stays hidden until a run starts.
    /// </summary>
    public override void Activate(bool loadDefault = true)
    {
      if (IsActive)
      {
        return;
      }

      EarsideController.MakeSingleEarside();

      if (m_controlTimer == null)
      {
        m_controlTimer = new Timer(ControlTimerHandler, null, -1, -1);
      }

      // A fresh Random is created on each activation.
      m_random = new Random();

      if (m_audiometer == null)
      {
        m_audiometer = m_audViewModel.Hardware.Device.GetInterface<IAudiometer>();
        if (m_audiometer != null)
        {
          PatientResponse = m_audiometer.PatientResponse;
        }

        Level2DownCommand.Update();
        Level2UpCommand.Update();
      }

      SetOutputsViewModel();
      SetMaskingOutputsViewModel();

      // Channel setup runs inside a SuspendUpdate scope on the audiometer.
      using (new SuspendUpdate(m_audiometer))
      {
        if (loadDefault)
        {
          SignalType = AudiometryGeneralSettings.SignalSettings.DefaultSignal;
          Level = AudiometryGeneralSettings.DefaultLevel;
        }

        if (m_audiometer != null)
        {
          m_audiometer.AudioMode = AudioMode.Audiometry;
          // Paired with the removal in Deactivate.
          SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;
          SignalChannel.InputGain = m_baseInputGain;
          SignalChannel.PulseType = PulseType.Continuous;
          SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
          SignalChannel.SignalType = SignalType.Tone;
          SignalChannel.Frequency = m_frequency;
          SignalChannel.Level = m_level;
          SignalChannel.IsSignalPresented = false;

          if (IsMaskingSupported)
          {
            MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
            MaskingChannel.SignalType = m_maskingSignalType;
            MaskingChannel.Frequency = m_frequency;
            MaskingChannel.Level = m_maskingLevel;
            MaskingChannel.PulseType = PulseType.Continuous;
            MaskingChannel.IsSignalPresented = m_isMaskingPresented;
          }

          // Set timing/pulses
          SetPulseTiming();

          m_audiometer.WarbleModulationFrequency =
            AudiometryGeneralSettings.WarbleModulationFrequency;
          m_audiometer.WarbleDeviationPercent =
            AudiometryGeneralSettings.WarbleDeviationPercent;

          UpdateMaskingEarside();
        }
      }

      if (m_patientResponse != null)
      {
        m_patientResponse.IsEnabled = true;
      }

      // Base activation runs only after the hardware is configured.
      base.Activate(loadDefault);
      m_audViewModel.CheckCalibration(m_outputsViewModel.SelectedOutputViewModel.Transducer);
    }

    /// <summary>
    /// Stops any run and then sets input gain to 0, overriding the base gain that Stop restored,
    /// before detaching the channel handlers.
    /// </summary>
    public override void Deactivate(bool resetTest)
    {
      base.Deactivate(resetTest);

      IsMaskingPresented = false;
      Stop();

      if (m_audiometer != null)
      {
        SignalChannel.InputGain = 0;
        SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
        if (IsMaskingSupported)
        {
          MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
        }
      }

      if (m_patientResponse != null)
      {
        m_patientResponse.IsEnabled = false;
      }

      if (AudiometryGeneralSettings.AutoDeactivateSilentKeys)
      {
        AudiometryGeneralSettings.UseSilentKeys = false;
      }
    }

    /// <summary>
    /// Stops any run. Only when the data set has data does it empty the set and clear every point
    /// in the cached curves; Start later adds back any cached curve missing from the set.
    /// </summary>
    public override void ClearData()
    {
      Stop();

      if (m_dataSet?.HasData == true)
      {
        m_dataSet.Clear();
        for (var i = 0; i < NumberOfSides; i++)
        {
          if (m_curveData[i] == null)
          {
            continue;
          }

          foreach (var point in m_curveData[i])
          {
            point.Clear();
          }
        }
      }
    }

    protected override void CreateSidePanels()
    {
      // Not used
    }

    /// <summary>
    /// Toggles the run. Requests with test false are ignored, as are requests made while there is
    /// no audiometer or the action is disabled.
    /// </summary>
    protected override void StartStop(bool test)
    {
      if (!test)
      {
        return;
      }

      // Ignore commands while the audiometer is not yet ready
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
    #endregion

    #endregion

    #endregion

    #region Properties

    #region Implementation of IAudiometryTestModel
    /// <summary>
    /// The setter compares against channel 1's actual level rather than m_maskingLevel, and sends
    /// the new value through the interval updater.
    /// </summary>
    public int MaskingLevel
    {
      get
      {
        return m_maskingLevel;
      }

      set
      {
        if (m_audiometer.Channels[1].Level == value)
        {
          return;
        }

        m_maskingLevel = value;
        m_maskingLevelUpdater.UpdateValue(value);

        // Record the level offset to keep the current level
        m_desiredLevelDifference = (int)(m_audiometer.Channels[0].Level - m_audiometer.Channels[1].Level);
      }
    }

    /// <summary>
    /// Left and right curves are slots 0 and 1 of m_curveData.
    /// </summary>
    public SisiCurveData LeftDataCurve
    {
      get
      {
        return m_curveData[0];
      }

      set
      {
        SetProperty(value, ref m_curveData[0]);
      }
    }

    public SisiCurveData RightDataCurve
    {
      get
      {
        return m_curveData[1];
      }

      set
      {
        SetProperty(value, ref m_curveData[1]);
      }
    }

    /// <summary>
    /// On an actual change, disables level entry and makes the level, frequency, masking and lock
    /// commands re-check whether they can run.
    /// </summary>
    public override bool IsRunning
    {
      get
      {
        return m_isRunning;
      }

      set
      {
        if (!SetProperty(value, ref m_isRunning))
        {
          return;
        }

        IsLevelDisabled = m_isRunning;
        LevelDownCommand.Update();
        LevelUpCommand.Update();
        FrequencyDownCommand.Update();
        FrequencyUpCommand.Update();
        ToggleIsMaskingCommand.Update();
        ToggleLockLevelCommand.Update();
      }
    }
    #endregion

    #region Implementation of ISisiTestViewModel

    /// <summary>
    /// Read at each presentation, so a change takes effect from the next rise.
    /// </summary>
    public int SisiLevel
    {
      get
      {
        return m_sisiLevel;
      }
      set
      {
        SetProperty(value, ref m_sisiLevel);
      }
    }

    /// <summary>
    /// Set by Start and the timer callback, which alternate Waiting and Present during a run.
    /// </summary>
    public SisiControlState ControlState
    {
      get
      {
        return m_controlState;
      }
      set
      {
        SetProperty(value, ref m_controlState);
      }
    }

    /// <summary>
    /// Builds a graph over the tone audiometry test's data when that test implements
    /// IAudiometryDataViewModel; otherwise returns null.
    /// </summary>
    private AudiogramGraphViewModel CreateAudiogramGraphViewModel(Earside earside)
    {
      if (m_audViewModel.Tests.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) is IAudiometryDataViewModel dataViewModel)
      {
        return new AudiogramGraphViewModel(earside, dataViewModel, this)
        {
          CanStartSignal = false
        };
      }
      return null;
    }
    /// <summary>
    /// Created on first read; a null result is not stored, so creation is tried again on each read.
    /// </summary>
    public AudiogramGraphViewModel LeftAudiogram
    {
      get
      {
        return m_audiogramGraphViewModel[0] ?? (m_audiogramGraphViewModel[0] = CreateAudiogramGraphViewModel(Earside.Left));
      }
    }

    public AudiogramGraphViewModel RightAudiogram
    {
      get
      {
        return m_audiogramGraphViewModel[1] ?? (m_audiogramGraphViewModel[1] = CreateAudiogramGraphViewModel(Earside.Right));
      }
    }

    public AudiogramGraphViewModel BothAudiogram
    {
      get
      {
        return m_audiogramGraphViewModel[2] ?? (m_audiogramGraphViewModel[2] = CreateAudiogramGraphViewModel(Earside.Both));
      }
    }

    /// <summary>
    /// True during the raised-gain part of each presentation; cleared when it ends and on Stop.
    /// </summary>
    public bool SisiIsPresented
    {
      get { return m_sisiIsPresented; }
      set
      {
        SetProperty(value, ref m_sisiIsPresented);
      }
    }

    #endregion

    #region Overrides of BaseAudTestViewModel
    /// <summary>
    /// Gates StartStop through IsTestActionEnabled.
    /// </summary>
    public override bool StartStopActionEnabled
    {
      get
      {
        return IsTestActionEnabled;
      }
    }

    protected override FrameworkElement GenerateView()
    {
      return new Views.Sisi.SisiView(this);
    }

    /// <summary>
    /// These explicit interface members forward to the same-named members of this view model.
    /// </summary>
    AudStandard IAudiometryTestModel.AudStandard
    {
      get
      {
        return AudStandard;
      }
    }

    IList<ITransducer> IAudiometryTestModel.Transducers
    {
      get
      {
        return Transducers;
      }
    }

    bool IAudiometryTestModel.IsHighFrequencySupported
    {
      get
      {
        return IsHighFrequencySupported;
      }
    }

    SignalType IAudiometryTestModel.SignalType
    {
      get
      {
        return SignalType;
      }

      set
      {
        SignalType = value;
      }
    }

    IPatientResponse IAudiometryTestModel.PatientResponse
    {
      get
      {
        return PatientResponse;
      }
    }
    #endregion
    #endregion
  }
}
