using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Data.Rem.OcclusionEffect;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.OE;
using RemHit = Common.Interfaces.Core.RemHit;

namespace Modules.RemModule.ViewModels.OE;

public class OETestViewModel : BaseRemTestViewModel
{

    #region Fields

    private bool m_isOpenRunning;
    private bool m_isClosedRunning;

    /// <summary>
    /// the OE test leaves the signal type as noise (because if the tester turns ambient noise off, it would leave the mixed hearing aid in an unusable state)...
    /// We restore the command's value once the test is deactivated.
    /// </summary>
    private SignalType m_savedSignalType;


    /// <summary>
    /// Our latest OE results. When both OE & RE are done, we convert to curve data and update m_oeCurveData
    /// </summary>
    private readonly OcclusionCurveData[] m_oeCurveData = new OcclusionCurveData[2];

    #endregion

    #region CTOR / Create

    public OETestViewModel(BaseRemViewModel remViewModel)
        : base(remViewModel, TestId.REOE)
    {
        m_testSettings.CurveType = RemCurveType.OcclusionEffect;

        StartOpenEarCommand = new ManualCommand(StartOpenEar, () => CanStart && !IsRunning);
        StartCloseEarCommand = new ManualCommand(StartCloseEar, CanStartClosedEar);
    }

    protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside) =>
        new RemGraphViewModel(earside, this, EarsideController, null, m_remViewModel.RemSettings)
        {
            CurveTypeUnits = RemCurveType.OcclusionEffect,
            // Changed from GeneralRemSettings.StartY to -60.
            StartY = -60
        };


    // The OE screen is special: Once the second curve is measured, it shows the result in a different way.
    // Rather than create this curve collection here, we will create it once the OE is complete.
    protected override IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside) => null;

    #endregion

    #region Event Handlers

    #region Rem ViewModel

    // We use OnRemViewModelPropertyChanged to watch for a transducer change, and send estimated conditions when it changes.
    private void OnRemViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case nameof(Earside):
                OnPropertyChanged(nameof(Earside));
                OnPropertyChanged(nameof(IsLevelEnabled));
                break;

            default:
                break;
        }
    }

    #endregion

    #region RemCore

    private void OnNewRemPointsAvailable(Earside earside, ProbePoint[] points)
    {
        var i = earside.Index();

        // Normally, we just update the progress from the RemCore, but in case there's a failure we need to fail it earlier
        UpdateProgress();

        if (RemCore.IsResultReady)
        {
            // The running flag is read before Stop() clears it; after Stop() both flags are false
            // and every result would be taken as closed-ear.
            var result = m_isOpenRunning ? "Reur" : "Reor";
            Stop();

            //if we have a measurement from OE, we can now create and show an occlusion curve. The OE is the second curve measured.
            if (m_oeCurveData[i] == null)
            {
                //First curve measured. Keep it temporarily and wait for second.
                m_oeCurveData[i] = CreateOcclusionDataCurve(earside);
            }

            // An open-ear result also stores the level it ran at, because a closed-ear start later
            // restores that level so both responses use the same level.
            if (result == "Reur") //ReUR is first
            {
                m_oeCurveData[i].Conditions.SignalLevel = m_level;
                m_oeCurveData[i].ReurPoints = points;
                m_oeCurveData[i].ReorPoints = null;
                // Commands are refreshed here so the closed-ear start, which requires open-ear
                // points for the current ear, can become enabled.
                UpdateCommands();
            }
            else
            {
                m_oeCurveData[i].ReorPoints = points;
            }

            // Only a record holding both responses is saved; with only one, a grey tentative curve
            // is shown.
            if (m_oeCurveData[i].ReurPoints != null && m_oeCurveData[i].ReorPoints != null) // Both curves available
            {
                Save(earside);
            }
            else
            {
                UpdateTemporaryVisibleCurves(earside);
            }
        }
    }

    private OcclusionCurveData CreateOcclusionDataCurve(Earside earside)
    {
        var curveData = new OcclusionCurveData();
        SetCurveDataConditions(curveData, earside);
        curveData.Conditions.SignalType = SignalType.Continuous;
            
        return curveData;
    }

    #endregion

    #endregion

    #region Public Methods / Properties

    #region Lifetime Events

    public override void Activate(bool loadDefaults = true)
    {
        if (IsActive)
        {
            return;
        }

        // For OE Test, please use the standard noise signal, to make it easier for the user.
        m_savedSignalType = TestSignal.SignalType;

        // Set RemCore to fixed tone average, 0.5 second averaging, 0.5 second RMS averaging, 3 seconds measurement, 4.5 tolerance
        RemCore.AveragingMode = RemHit.AveragingMode.FixedTone;
        // These settings apply only while this screen is active; Deactivate sets each one back to
        // null.
        RemCore.AveragingTime = 0.5;
        RemCore.RmsAveragingTime = 0.5;
        RemCore.MeasurementTime = 3; //secs
        RemCore.Tolerance = 4.5;
        RemCore.RmsWeightingType = GeneralRemSettings.RmsWeighting;

        // Attach RemCore events
        RemCore.OnStableData += OnNewRemPointsAvailable;
        
        m_dataNeedsUpdate = true;

        m_remViewModel.PropertyChanged += OnRemViewModelPropertyChanged;

        base.Activate(loadDefaults);
    }

    public override void Deactivate(bool resetTest)
    {
        //If we've deactivated and are the Active screen then make sure to stop what we are doing
        if (!IsActive)
        {
            return;
        }

        // Stopping comes before the handler is detached and the RemCore settings are cleared, so a
        // running measurement ends under the settings it started with.
        Stop();

        // Detach RemCore events
        RemCore.OnStableData -= OnNewRemPointsAvailable;

        RemCore.AveragingMode = null;
        RemCore.AveragingTime = null;
        RemCore.RmsAveragingTime = null;
        RemCore.MeasurementTime = null;
        RemCore.Tolerance = null;
        RemCore.RmsWeightingType = null;

        TestSignal.SignalType = m_savedSignalType;

        m_remViewModel.PropertyChanged -= OnRemViewModelPropertyChanged;

        base.Deactivate(resetTest);
    }

    #endregion

    protected override void UpdateRefRms(Earside earside, double rms)
    {
        base.UpdateRefRms(earside, rms);
    }

    #region Loaded Curve Data Updates

    protected override void OnCreateCurveData()
    {
    }

    protected override void OnUpdateLiveCurves()
    {
    }

    #endregion Loaded Curve Data Updates

    #endregion

    #region Overrides

    #region Curve Management

    protected override bool Save(Earside earside)
    {
        // Remove the "temporary" live & tentative curves before saving permanently
        ClearVisibleCurves(earside, true);
        
        var i = earside.Index();
        m_oeCurveData[i].CreateTime = DateTime.Now;
        var curveData = m_oeCurveData[i];
        
        GetDataSet(earside).Add(curveData);
        AddVisibleCurve(earside, curveData); // as MeasuredLocked

        // Starting a new curveData
        m_oeCurveData[i] = CreateOcclusionDataCurve(earside);
        // The new pending record carries the saved level and copies of both point arrays, so a
        // repeat closed-ear run can reuse the open-ear response and level without measuring the
        // open ear again.
        m_oeCurveData[i].Conditions.SignalLevel = curveData.Conditions.SignalLevel;
        // The arrays are copied rather than shared, so a later change to the pending record's
        // points does not alter the curve just added to the data set.
        m_oeCurveData[i].ReurPoints = new ProbePoint[curveData.ReurPoints.Length];
        m_oeCurveData[i].ReorPoints = new ProbePoint[curveData.ReorPoints.Length];
        curveData.ReurPoints.CopyTo(m_oeCurveData[i].ReurPoints, 0);
        curveData.ReorPoints.CopyTo(m_oeCurveData[i].ReorPoints, 0);

        UpdateTemporaryVisibleCurves(earside);
        
        return true;
    }

    private OcclusionDataSet GetDataSet(Earside earside)
    {
        var session = GetSession(earside);
        if (session == null)
        {
            return null;
        }

        // A session without an occlusion data set gets a new empty one, so callers get null only
        // when there is no session.
        if (!(session.FirstOrDefault(n => n.TestId == TestId) is OcclusionDataSet dataSet))
        {
            dataSet = new OcclusionDataSet();
            session.Add(dataSet);
        }

        return dataSet;
    }

    protected override bool UpdateVisibleCurves(Earside earside)
    {
        earside.Index();
        
        var dataSet = GetDataSet(earside);
        ClearVisibleCurves(earside, false);

        // With no session the visible curves stay cleared and the method still reports success.
        if (dataSet == null)
        {
            return true;
        }

        foreach (var curveData in dataSet)
        {
            AddVisibleCurve(earside, curveData);
        }

        UpdateTemporaryVisibleCurves(earside);
        
        return true;
    }

    private void AddVisibleCurve(Earside earside, OcclusionCurveData curve)
    {
        if (curve == null)
        {
            return;
        }

        AddVisibleCurve(earside, new OeCurveViewModel(
            curve, OeCurveType.OcclusionEffect, earside, InterpolationMethod, GeneralRemSettings.SmoothIndex), false);
    }

    // Update or create the formerly-live OE curve for the purposes of updating the graph
    // Pre-"save" the approximated-OE curve in the UI
    private void UpdateTemporaryVisibleCurves(Earside earside)
    {
        var i = earside.Index();
        ClearVisibleCurves(earside, true);
        
        // The tentative grey curve is shown only when open-ear points are pending for this ear; it
        // cannot be deleted, hidden or commented.
        if (m_oeCurveData[i] != null && m_oeCurveData[i].ReurPoints != null)
            //if OE is the only one that ran - we need to show it.
        {
            AddVisibleCurve(earside, new OeCurveViewModel(
                m_oeCurveData[i], OeCurveType.Open, earside, GeneralRemSettings.InterpolationMethod,
                GeneralRemSettings.SmoothIndex) // as Tentative/Live
            {
                CanDelete = false,
                CanHide = false,
                CanEditComment = false,
                OverrideColor = Colors.Gray,
                LineThickness = 1
            }, true);
        }
    }

    protected override void DeleteCurve(IRemCurveViewModel curve)
    {
        if (curve == null || !CanDeleteCurve(curve))
        {
            return;
        }

        // Clearing the closed-ear points of the pending record means a record holding both
        // responses is saved again only after a new closed-ear run, while its open-ear points stay
        // usable for that run.
        if (m_oeCurveData[curve.Earside.Index()] != null)
        {
            m_oeCurveData[curve.Earside.Index()].ReorPoints = null;
        }

        DeleteCurve<OcclusionDataSet, OcclusionCurveData>(curve, true);
        RemoveVisibleCurve(curve.Earside, curve, false);

        UpdateCommands();
    }

    #endregion Curve Management

    #region Level Control

    /// <summary>
    /// The level is locked during a closed-ear run so it keeps the level stored from the open-ear
    /// run.
    /// </summary>
    public override bool IsLevelEnabled => !IsClosedRunning;

    protected override void EarsideChanged(Earside earside)
    {
        UpdateCommands();
    }

    #endregion

    #region Start / Stop

    /// <summary>
    /// Start the correct curve's measurement, updating the view model properties so the proper buttons/colors/graphs are shown
    /// </summary>
    /// <param name="type">The type of curve to measure</param>
    private void Start(OeCurveType type)
    {
        if (m_isOpenRunning || m_isClosedRunning)
        {
            return;
        }

        // The signal is forced to noise for both runs; the type saved at activation is written
        // back on deactivation.
        TestSignal.SignalType = SignalType.Noise;

        // The closed-ear run takes the level stored with the open-ear run of the same ear. For
        // example, a stored level of 64.6 becomes Level 65.
        if (type != OeCurveType.Open && m_oeCurveData[Earside.Index()].Conditions.SignalLevel.HasValue)
        {
            // This will update 'Level' & RmsAtSelectedLevel, and LevelRegulator.TargetLevel in turn
            Level = (int)Math.Round(m_oeCurveData[Earside.Index()].Conditions.SignalLevel.Value);
        }
        // end if we're Reor

        if (type == OeCurveType.Open)
        {
            IsOpenRunning = true;
        }
        else
        {
            IsClosedRunning = true;
        }

        // For some reason the E9 occasionally throws a divide-by-zero exception when starting an OE test, so trap it and display the message without crashing the app.
        try
        {
            // An exception from starting the RemCore is shown as a warning instead of ending the
            // app; the running flag set above stays set, so Stop can still reset it.
            m_remViewModel.RemCore.Start(autoStop: false, Earside);
        }
        catch (Exception e)
        {
            SuiteProps.WarningMessageBox(e.Message, null);
        }

        // The regulator target and mode are set after the start call and are applied even when the
        // start call threw.
        LevelRegulator.TargetLevel = m_level;
        LevelRegulator.Mode = LevelRegulatorMode.Regulate;
    }

    public override int Level
    {
        get => base.Level;
        set
        {
            base.Level = value;
            LevelRegulator.TargetLevel = Level;
        }
    }

    /// <summary>
    /// Start the open ear portion of the measurement
    /// </summary>
    private void StartOpenEar()
    {
        if (m_isOpenRunning || m_isClosedRunning)
        {
            return;
        }

        Start(OeCurveType.Open);
    }

    /// <summary>
    /// Start the closed ear portion of the measurement
    /// </summary>
    private void StartCloseEar()
    {
        if (m_isClosedRunning || m_isOpenRunning)
        {
            return;
        }

        Start(OeCurveType.Occluded);
    }

    /// <summary>
    /// Stop either portion of the measurement, depending on which portion is running
    /// </summary>
    public override void Stop(bool saveData = true)
    {
        if (!IsRunning)
        {
            return;
        }

        // Stop returns early when nothing is running, so a repeat call leaves the state unchanged.
        m_liveRemCurves.Clear();
        TestState = TestState.Undefined;

        // The running flag picks which flag to clear; if neither flag is set the method has
        // already returned.
        var type = m_isOpenRunning ? OeCurveType.Open : OeCurveType.Occluded;

        m_remViewModel.RemCore.Stop(Earside);
        var i = Earside.Index();

        if (type == OeCurveType.Open)
        {
            IsOpenRunning = false;
        }
        else
        {
            IsClosedRunning = false;
        }

        _ = RemCore.IsResultReady;

        // The reference RMS is reset to zero for both ears once a run ends.
        UpdateRefRms(Earside.Both, 0);
    }

    #endregion Start / Stop

    #region Control Visibility

    public override IObservableCollection<ITargetCurveViewModel> Targets => null;

    public override IObservableCollection<AudiogramCurveViewModel> Audiograms => null;

    #endregion Control Visibility

    protected override void UpdateCommands()
    {
        StartOpenEarCommand.Update();
        StartCloseEarCommand.Update();
        StopCommand.Update();
        ToggleEarsideCommand.Update();
    }

    #endregion Overrides

    #region Properties

    public override bool IsRunning
    {
        get => IsOpenRunning || IsClosedRunning;
        protected set
        {
            if (IsRunning == value)
            {
                return;
            }

            // The getter is derived from the two flags, so here IsRunning still reports the old
            // state: a true value means the run is ending.
            if (!IsRunning)
            {
                TestState = TestState.Measuring;
            }
            else
            {
                IsOpenRunning = false;
                IsClosedRunning = false;
                TestState = TestState.Ready;
            }

            OnPropertyChanged(nameof(IsLevelEnabled));
            UpdateCommands();
        }
    }

    public bool IsOpenRunning
    {
        get => m_isOpenRunning;
        private set
        {
            if (value == m_isOpenRunning)
            {
                return;
            }

            m_isOpenRunning = value;

            // The cast assumes every visible curve is an OeCurveViewModel; any other type would
            // throw an InvalidCastException here.
            foreach (OeCurveViewModel curveModel in VisibleRemCurves)
            {
                curveModel.IsFaded = (m_isClosedRunning || m_isOpenRunning);
            }

            TestState = m_isOpenRunning ? TestState.Measuring : TestState.Ready;

            UpdateCommands();

            OnPropertyChanged(nameof(IsOpenRunning));
            OnPropertyChanged(nameof(IsRunning));
        }
    }

    public bool IsClosedRunning
    {
        get => m_isClosedRunning;
        set
        {
            if (value == m_isClosedRunning)
            {
                return;
            }

            m_isClosedRunning = value;

            foreach (OeCurveViewModel curveModel in VisibleRemCurves)
            {
                curveModel.IsFaded = (m_isClosedRunning || m_isOpenRunning);
            }

            TestState = m_isClosedRunning ? TestState.Measuring : TestState.Ready;

            UpdateCommands();

            OnPropertyChanged(nameof(IsClosedRunning));
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(IsLevelEnabled));
        }
    }

    public override double TestProgress => RemCore.TestProgress;

    #endregion

    #region Commands

    public ManualCommand StartOpenEarCommand { get; }
    public ManualCommand StartCloseEarCommand { get; }

    #endregion

    protected override FrameworkElement GenerateView() => new OEView(this);

    // This differs from the one in BaseDataSetViewModel because we don't have any placeholders. We'll actually need to apply the data if/when it arrives.

    public override void ClearData()
    {
        // Clear out the existing data

        (m_remViewModel.LeftSession.FirstOrDefault(n => n.TestId == TestId) as OcclusionDataSet)?.Clear();
        (m_remViewModel.RightSession.FirstOrDefault(n => n.TestId == TestId) as OcclusionDataSet)?.Clear();

        // Clearing the pending records means the closed-ear start stays disabled until a new
        // open-ear run.
        m_oeCurveData[Earside.Right.Index()] = null;
        m_oeCurveData[Earside.Left.Index()] = null;

        ClearVisibleCurves(Earside.Both, true);
        UpdateVisibleCurves();

        UpdateCommands();

        m_colorPool.Reset();
    }

    // utility

    private bool CanStartClosedEar() => CanStart && !IsRunning && IsActive && m_oeCurveData[Earside.Index()]?.ReurPoints != null;
}
