/*
 * Runs the MHA test screen. It keeps a left and a right gain curve, either calculated from
 * tone-audiometry data by a target calculator chosen through the fitting prescription type, or
 * edited by hand through graph clicks. It hands the displayed curves to one equalization
 * calculator per ear, built on the device's playback control. Activate wires everything up in
 * order: device settings, equalization calculators, media players, empty manual curves, event
 * subscriptions, then the data set and the calculator. Deactivate stops playback and removes the
 * subscriptions. Level, signal type, binaural output and simulation changes are forwarded to the
 * device or the equalization calculators as they happen.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Simulators.Mha;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SettingsUi;
using Common.SuiteTools;
using Common.TargetCalculator;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.HlsMhaModule.Views.Mha;

namespace Modules.HlsMhaModule.ViewModels.Mha
{
  internal class MhaTestViewModel : BaseTestViewModel
  {
    private bool m_isSimulating;
    private bool m_isTesting;
    /// <summary>
    /// The output level starts at 70 and is kept within 0 to 100, and the level commands move it in
    /// steps of 5.
    /// </summary>
    private int m_level = 70;
    private readonly HlsMhaViewModel m_hlsMhaViewModel;
    private readonly AudSettings m_audSettings;
    private readonly GeneralSettings m_generalSettings;
    private readonly MhaSettings m_mhaSettings;
    private readonly MhaGraphViewModel m_mhaGraphViewModel;
    private global::Common.Interfaces.Targets.ITargetCalculator m_targetCalculator;
    private MhaEqualizationCalculator[] m_eqCalculator;
    private IPlaybackControl m_playbackControl;
    private readonly int[] m_frequencies = AudConstants.Frequencies;
    private bool m_isBinaural = true;
    private SignalType m_signalType = SignalType.PinkNoise;
    /// <summary>
    /// Activate first looks for a playlist whose name contains this text, before falling back to
    /// any playlist whose type passes CanUseWithMhaHls.
    /// </summary>
    private const string DefaultPlaylistName = "Sound Sensations";
    private AudiometryDataSet m_audDataSet;
    /// <summary>
    /// These are the manual curves, slot 0 left and slot 1 right. They are created empty on the
    /// first Activate and kept across activations. They are displayed only while no target
    /// calculator exists, that is under ManualTarget. StorePoint and DeletePoint edit them.
    /// </summary>
    private readonly MhaGainCurveViewModel[] m_mhaCurveVms = new MhaGainCurveViewModel[2];
    private const FittingPrescriptionType DefaultFittingPrescriptionType = FittingPrescriptionType.Audiogram;
    private FittingPrescriptionType m_selectedFittingPrescriptionType = FittingPrescriptionType.Audiogram;
    private readonly List<FittingPrescriptionType> m_fittingPrescripTypes = new List<FittingPrescriptionType>(7)
    {
      FittingPrescriptionType.ManualTarget,
      FittingPrescriptionType.LeftRight,
      FittingPrescriptionType.RightLeft,
      FittingPrescriptionType.BinauralMean,
      FittingPrescriptionType.BinauralWorst,
      FittingPrescriptionType.BinauralBetter,
      FittingPrescriptionType.Audiogram
    };

    public MhaTestViewModel(IModuleController moduleController, HlsMhaViewModel hlsMhaViewModel) : base(moduleController, TestId.Mha)
    {
      m_hlsMhaViewModel = hlsMhaViewModel;
      m_generalSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();
      m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
      m_mhaSettings = m_moduleController.SettingsManager.GetSetting<global::Common.Config.TestSettings.Simulators.SimSettings>().MhaSettings;
      SwitchEarsideCommand = new ManualCommand(new Action(SwitchEarside));
      // LevelDown is enabled while the level is above 0 and LevelUp while it is below 100. The
      // Level setter clamps any overshoot and refreshes both commands.
      LevelDownCommand = new ManualCommand(() => Level -= 5, () => m_level > 0);
      LevelUpCommand = new ManualCommand(() => Level += 5, () => m_level < 100);
      // Graph clicks call StorePoint or DeletePoint with the click position and the ear of the
      // graph that was clicked.
      m_mhaGraphViewModel = new MhaGraphViewModel(new Action<Point, Earside>(StorePoint), new Action<Point, Earside>(DeletePoint));
    }

    public AudSettings AudSettings => m_audSettings;

    public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

    public AudiometryGeneralSettings AudiometryGeneralSettings => m_audSettings.AudiometryGeneralSettings;

    public GeneralSettings GeneralSettings => m_generalSettings;

    public AudiometryDataSet AudiometryDataSet
    {
      get => m_audDataSet;
      set
      {
        // Assigning the same instance does nothing. A new data set is also handed to the current
        // calculator, if one exists, so calculated targets use the selected audiometry.
        if (m_audDataSet == value)
          return;
        m_audDataSet = value;
        if (m_targetCalculator != null)
          m_targetCalculator.DataSet = m_audDataSet;
        OnPropertyChanged();
      }
    }

    protected override void OnEarsideChanged()
    {
      m_mhaGraphViewModel.CurrentEarside = Earside;
      if (m_playbackControl == null)
        return;
      // In binaural mode both outputs stay enabled whatever ear is selected. Otherwise only the
      // selected ear is enabled.
      m_playbackControl.EnableOutput = IsBinaural ? Earside.Both : Earside;
    }

    private void SwitchEarside()
    {
      Earside = Earside.Opposite();
      m_mhaGraphViewModel.CurrentEarside = Earside;
    }

    private void OnCurrentSessionsCollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs args)
    {
      ISession session1;
      // Only added or replaced sessions are examined, and only the first new item of each.
      // Removals and resets leave the current data set in place.
      switch (args.Action)
      {
        case NotifyCollectionChangedAction.Add:
          session1 = args.NewItems[0] as ISession;
          if (session1 == null || session1.ModuleId != ModuleId.Aud)
            break;
          UpdateDataSet(session1);
          break;
        case NotifyCollectionChangedAction.Replace:
          ISession session2 = args.NewItems[0] as ISession;
          if (session2 == null || session2.ModuleId != ModuleId.Aud)
            break;
          UpdateDataSet(session2);
          break;
      }
    }

    public override void UpdateDataSet(ISession session = null)
    {
      // Without an explicit session the first Aud session is used. With none at all, the current
      // data set is kept.
      if (session == null)
        session = m_moduleController.Sessions.FirstOrDefault(m => m.ModuleId == ModuleId.Aud);
      if (session == null)
        return;
      // Takes the session's first tone-audiometry item; if there is none, the data set becomes
      // null.
      AudiometryDataSet audiometryDataSet = (AudiometryDataSet) session.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);
      AudiometryDataSet = audiometryDataSet;
    }

    /// <summary>
    /// Resetting to Audiogram goes through the setter, so the target calculator and the displayed
    /// curves are rebuilt only when the type actually changes.
    /// </summary>
    public override void ClearData() => SelecteFittingPrescriptionType = FittingPrescriptionType.Audiogram;

    internal int RoundLevel(double dValue)
    {
      // The rounded value is taken as an integer and then snapped to a multiple of 5, so 12
      // becomes 10 and 13 becomes 15. For negative values the C# remainder is zero or negative, so
      // the first branch always applies and the value moves up to the next multiple of 5: -13
      // becomes -10.
      int level = (int) Calc.Round(dValue);
      if (level % 5 < 2.5)
        level -= level % 5;
      else
        level = level - level % 5 + 5;
      return level;
    }

    internal int RoundFrequency(double dValue)
    {
      int requestedFrequency = (int) Math.Round(dValue);
      // The request is clamped to 125–8000 before matching.
      if (requestedFrequency < 125)
        requestedFrequency = 125;
      if (requestedFrequency > 8000)
        requestedFrequency = 8000;
      int closestFrequency = 0;
      double smallestDistance = double.MaxValue;
      // Distances are differences of logarithms, that is frequency ratios, so a value maps to the
      // nearest entry in octave terms. With 1000 and 2000 in the list, 1400 picks 1000, because
      // 1400/1000 is a smaller ratio than 2000/1400. A tie keeps the earlier entry, and an empty
      // list returns 0.
      double logRequested = Math.Log(requestedFrequency);
      foreach (int frequency in m_frequencies)
      {
        double distance = Math.Abs(logRequested - Math.Log(frequency));
        if (distance < smallestDistance)
        {
          smallestDistance = distance;
          closestFrequency = frequency;
        }
      }
      return closestFrequency;
    }

    public void StorePoint(Point point, Earside earside)
    {
      // No point is stored while both ears are selected.
      if (Earside == Earside.Both)
        return;
      // A click on the other ear's graph first switches to that ear. When the
      // ConsumePlotSelectionMouseClick suite setting is on, that click only switches and stores
      // nothing.
      if (earside != Earside)
      {
        Earside = earside;
        if (SuiteProps.GetSetting<global::Common.Config.Suite.SuiteSettings>().AdvancedSettings.ConsumePlotSelectionMouseClick)
          return;
      }
      int frequency = RoundFrequency(point.X);
      int roundLevel = RoundLevel(point.Y);
      // Rounded levels outside the graph's -20 to 70 range are ignored.
      if (roundLevel < m_mhaGraphViewModel.MinY || roundLevel > m_mhaGraphViewModel.MaxY)
        return;
      // Editing a calculated curve first copies the displayed curves into the manual slots and
      // then switches to ManualTarget. That switch drops the calculator and displays the manual
      // slots, so editing starts from the calculated target. Swapping these steps would display
      // the previous manual curves and lose the calculated ones.
      if (m_selectedFittingPrescriptionType != FittingPrescriptionType.ManualTarget)
      {
        m_mhaCurveVms[0] = m_mhaGraphViewModel.LeftGainCurveViewModel;
        m_mhaCurveVms[1] = m_mhaGraphViewModel.RightGainCurveViewModel;
        SelecteFittingPrescriptionType = FittingPrescriptionType.ManualTarget;
      }
      // A Both argument falls back to the selected ear, which at this point is a single ear.
      MhaGainCurveViewModel gainCurveViewModel = m_mhaCurveVms[(earside == Earside.Both ? Earside : earside).Index()];
      if (gainCurveViewModel == null)
        return;
      // A point at the same frequency only gets its gain changed. A new point is inserted before
      // the first higher frequency, or appended, so an ascending list stays ascending.
      MhaGainPoint mhaGainPoint1 = gainCurveViewModel.Points.FirstOrDefault(n => n.Frequency == frequency);
      if (mhaGainPoint1 == null)
      {
        MhaGainPoint item = new MhaGainPoint(frequency, roundLevel);
        MhaGainPoint mhaGainPoint2 = gainCurveViewModel.Points.FirstOrDefault(n => n.Frequency > frequency);
        if (mhaGainPoint2 == null)
        {
          gainCurveViewModel.Points.Add(item);
          return;
        }
        gainCurveViewModel.Points.Insert(gainCurveViewModel.Points.IndexOf(mhaGainPoint2), item);
      }
      else
        mhaGainPoint1.Gain = roundLevel;
    }

    public void DeletePoint(Point point, Earside earside)
    {
      // Deletion acts on the manual slots whatever prescription is selected. It removes a point
      // only when both its rounded frequency and its rounded level match, so the click must land
      // near the point's own level.
      int frequency = RoundFrequency(point.X);
      int gain = RoundLevel(point.Y);
      MhaGainCurveViewModel gainCurveViewModel = m_mhaCurveVms[earside.Index()];
      if (gainCurveViewModel == null)
        return;
      MhaGainPoint mhaGainPoint = gainCurveViewModel.Points.FirstOrDefault(n => n.Frequency == frequency && n.Gain == gain);
      if (mhaGainPoint == null)
        return;
      gainCurveViewModel.Points.Remove(mhaGainPoint);
    }

    public bool IsSimulating
    {
      get => m_isSimulating;
      set
      {
        if (value == m_isSimulating)
          return;
        m_isSimulating = value;
        // The flag goes to both equalization calculators inside one SuspendUpdate scope on the
        // playback control. Before the first Activate the calculator array is null, and only the
        // flag changes.
        using (new SuspendUpdate(m_playbackControl))
        {
          if (m_eqCalculator?[0] != null)
            m_eqCalculator[0].IsSimulating = m_isSimulating;
          if (m_eqCalculator?[1] != null)
            m_eqCalculator[1].IsSimulating = m_isSimulating;
        }
        OnPropertyChanged();
      }
    }

    public bool IsBinaural
    {
      get => m_isBinaural;
      set
      {
        if (value == m_isBinaural)
          return;
        m_isBinaural = value;
        if (m_playbackControl != null)
          m_playbackControl.EnableOutput = IsBinaural ? Earside.Both : Earside;
        OnPropertyChanged();
      }
    }

    public SignalType Signal
    {
      get => m_signalType;
      set
      {
        if (value == m_signalType)
          return;
        m_signalType = value;
        // The signal type is forwarded at once when a device is present; otherwise Activate
        // applies it later.
        if (m_playbackControl != null)
          m_playbackControl.SignalType = m_signalType;
        OnPropertyChanged();
      }
    }

    public bool IsTesting
    {
      get => m_isTesting;
      set => SetProperty(value, ref m_isTesting);
    }

    public HlsMhaViewModel HlsMhaViewModel => m_hlsMhaViewModel;

    public ICommand SwitchEarsideCommand { get; private set; }

    public int Level
    {
      get => m_level;
      set
      {
        if (value == m_level)
          return;
        // The equality check runs before clamping, so setting 105 while at 100 still assigns 100
        // and raises a change notification.
        if (value < 0)
          value = 0;
        if (value > 100)
          value = 100;
        m_level = value;
        if (m_playbackControl != null)
          m_playbackControl.Level = m_level;
        OnPropertyChanged();
        // Refreshing both commands re-evaluates their 0 and 100 limits after every accepted
        // change.
        LevelDownCommand.Update();
        LevelUpCommand.Update();
      }
    }

    public MhaGraphViewModel MhaGraphViewModel => m_mhaGraphViewModel;

    public ManualCommand LevelUpCommand { get; private set; }

    public ManualCommand LevelDownCommand { get; private set; }

    private void UpdateTargetCalculator()
    {
      // The old calculator is unsubscribed first so it no longer triggers curve refreshes.
      // ManualTarget uses no calculator; any other type gets a new calculator fed the current data
      // set.
      if (m_targetCalculator != null)
        m_targetCalculator.TargetsUpdated -= new Action<Earside, IList<FittingCurveType>>(OnTargetCalculatorTargetsUpdated);
      if (m_selectedFittingPrescriptionType == FittingPrescriptionType.ManualTarget)
      {
        m_targetCalculator = null;
      }
      else
      {
        m_targetCalculator = TargetCalculatorManager.CreateTargetCalculator(m_selectedFittingPrescriptionType);
        m_targetCalculator.DataSet = AudiometryDataSet;
      }
      if (m_targetCalculator != null)
        m_targetCalculator.TargetsUpdated += new Action<Earside, IList<FittingCurveType>>(OnTargetCalculatorTargetsUpdated);
      UpdateGainCurves();
    }

    private void OnTargetCalculatorTargetsUpdated(
      Earside earside,
      IList<FittingCurveType> curveTypes)
    {
      // Any target update recomputes both ears, whatever ear and curve types the event reports.
      UpdateGainCurves();
    }

    public FittingPrescriptionType SelecteFittingPrescriptionType
    {
      get => m_selectedFittingPrescriptionType;
      set
      {
        if (value == m_selectedFittingPrescriptionType)
          return;
        m_selectedFittingPrescriptionType = value;
        UpdateTargetCalculator();
        OnPropertyChanged();
      }
    }

    private void UpdateGainCurves()
    {
      if (m_targetCalculator == null)
      {
        // With no calculator the manual curves are displayed, the same instances that StorePoint
        // and DeletePoint edit.
        m_mhaGraphViewModel.LeftGainCurveViewModel = m_mhaCurveVms[0];
        m_mhaGraphViewModel.RightGainCurveViewModel = m_mhaCurveVms[1];
      }
      else
      {
        // The calculator holds the ear as state, so Earside must be set before each
        // CalculateTarget call. Each refresh replaces both calculated curves with new objects
        // built from the Output curve.
        m_targetCalculator.Earside = Earside.Left;
        m_mhaGraphViewModel.LeftGainCurveViewModel = new MhaGainCurveViewModel(Earside.Left, m_targetCalculator.CalculateTarget(FittingCurveType.Output));
        m_targetCalculator.Earside = Earside.Right;
        m_mhaGraphViewModel.RightGainCurveViewModel = new MhaGainCurveViewModel(Earside.Right, m_targetCalculator.CalculateTarget(FittingCurveType.Output));
      }
      // Each equalization calculator receives the curve now displayed for its ear, whether manual
      // or calculated.
      if (m_eqCalculator?[0] != null)
        m_eqCalculator[0].GainCurveViewModel = m_mhaGraphViewModel.LeftGainCurveViewModel;
      if (m_eqCalculator?[1] != null)
        m_eqCalculator[1].GainCurveViewModel = m_mhaGraphViewModel.RightGainCurveViewModel;
    }

    public List<FittingPrescriptionType> FittingPrescripTypes => m_fittingPrescripTypes;

    public override void Activate(bool loadDefaults = true)
    {
      // A second Activate while already active does nothing.
      if (IsActive)
        return;
      base.Activate(loadDefaults);
      // Forces a single ear and shows that ear on the graph.
      EarsideController.MakeSingleEarside();
      m_mhaGraphViewModel.CurrentEarside = Earside;
      // The playback control is looked up once and then reused. If the device offers none, the
      // device settings and the equalization calculators are skipped.
      if (m_playbackControl == null)
        m_playbackControl = HlsMhaViewModel.Hardware.Device.GetInterface<IPlaybackControl>();
      if (m_eqCalculator == null)
        m_eqCalculator = new MhaEqualizationCalculator[2];
      if (m_playbackControl != null)
      {
        using (new SuspendUpdate(m_playbackControl))
        {
          m_playbackControl.OutputType = m_mhaSettings.OutputType;
          m_playbackControl.Level = m_level;
          m_playbackControl.SignalType = m_signalType;
          m_playbackControl.EnableOutput = IsBinaural ? Earside.Both : Earside;
          // Calculator slots match the curve slots, 0 with the left curve and 1 with the right in
          // UpdateGainCurves. Existing calculators are only updated.
          for (int index = 0; index < 2; ++index)
          {
            if (m_eqCalculator[index] == null)
              m_eqCalculator[index] = new MhaEqualizationCalculator(m_playbackControl, index.ToEarside(), m_mhaSettings);
            else
              m_eqCalculator[index].Update();
          }
        }
      }
      if (m_hlsMhaViewModel.FilePlayerViewModel != null)
      {
        // A playlist already set on the file player is kept; the two fallbacks are tried only when
        // none is set.
        if (m_hlsMhaViewModel.FilePlayerViewModel.Playlist == null)
          m_hlsMhaViewModel.FilePlayerViewModel.Playlist = m_hlsMhaViewModel.PlaylistManager.Playlists.FirstOrDefault(n => n.Name.Contains(DefaultPlaylistName));
        if (m_hlsMhaViewModel.FilePlayerViewModel.Playlist == null)
          m_hlsMhaViewModel.FilePlayerViewModel.Playlist = m_hlsMhaViewModel.PlaylistManager.Playlists.FirstOrDefault(n => n.PlaylistType.CanUseWithMhaHls());
        m_hlsMhaViewModel.FilePlayerViewModel.Activate();
        m_hlsMhaViewModel.FilePlayerViewModel.PropertyChanged += new PropertyChangedEventHandler(OnPlayerPropertyChanged);
      }
      if (m_hlsMhaViewModel.CdPlayerViewModel != null)
      {
        m_hlsMhaViewModel.CdPlayerViewModel.Activate();
        m_hlsMhaViewModel.CdPlayerViewModel.PropertyChanged += new PropertyChangedEventHandler(OnPlayerPropertyChanged);
      }
      if (m_mhaCurveVms[0] == null)
        m_mhaCurveVms[0] = new MhaGainCurveViewModel(Earside.Left);
      if (m_mhaCurveVms[1] == null)
        m_mhaCurveVms[1] = new MhaGainCurveViewModel(Earside.Right);
      // These subscriptions are removed again in Deactivate, and the IsActive guard keeps them
      // from being added twice.
      m_moduleController.Sessions.CollectionChanged += new NotifyCollectionChangedEventHandler(OnCurrentSessionsCollectionChanged);
      m_mhaSettings.PropertyChanged += new PropertyChangedEventHandler(OnMhaSettingsPropertyChanged);
      // The data set is loaded before the calculator is rebuilt, so the new calculator and the
      // first curves use the current audiometry.
      UpdateDataSet();
      UpdateTargetCalculator();
    }

    public override void Deactivate(bool resetTest)
    {
      if (!IsActive)
        return;
      // Simulation is turned off first, which also clears the flag in both equalization
      // calculators.
      IsSimulating = false;
      base.Deactivate(resetTest);
      m_mhaSettings.PropertyChanged -= new PropertyChangedEventHandler(OnMhaSettingsPropertyChanged);
      m_moduleController.Sessions.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnCurrentSessionsCollectionChanged);
      // Playback on the device is stopped before the players are detached.
      if (m_playbackControl != null)
        m_playbackControl.IsPlaying = false;
      if (m_hlsMhaViewModel.FilePlayerViewModel != null)
      {
        m_hlsMhaViewModel.FilePlayerViewModel.PropertyChanged -= new PropertyChangedEventHandler(OnPlayerPropertyChanged);
        m_hlsMhaViewModel.FilePlayerViewModel.Deactivate();
      }
      if (m_hlsMhaViewModel.CdPlayerViewModel == null)
        return;
      m_hlsMhaViewModel.CdPlayerViewModel.Deactivate();
      m_hlsMhaViewModel.CdPlayerViewModel.PropertyChanged -= new PropertyChangedEventHandler(OnPlayerPropertyChanged);
    }

    private void OnPlayerPropertyChanged(
      object sender,
      PropertyChangedEventArgs e)
    {
      // Mirrors the player's play state to the device, when one is present.
      if (!(e.PropertyName == "IsPlaying") || !(sender is MediaPlayerViewModel playerViewModel) || m_playbackControl == null)
        return;
      m_playbackControl.IsPlaying = playerViewModel.IsPlaying;
    }

    private void OnMhaSettingsPropertyChanged(
      object sender,
      PropertyChangedEventArgs e)
    {
      // An output type change stops playback before the new output type is applied; other setting
      // changes are ignored here.
      if (!(e.PropertyName == "OutputType") || m_playbackControl == null)
        return;
      m_playbackControl.IsPlaying = false;
      m_playbackControl.OutputType = m_mhaSettings.OutputType;
    }

    protected override FrameworkElement GenerateView() => new MhaTestView(this);

    protected override ISetup GenerateSetup() => new BaseSetupViewModel(m_mhaSettings, TestId.Mha);
  }
}
