/*
 * Runs the REM sampling test, which shows raw sample stream points per ear rather than spectra. On
 * Activate it creates a curve and graph view model pair for each core, then subscribes to the
 * core's sample stream so that incoming point arrays are stored in the curve for their ear, unless
 * the view is frozen. The curve type, zoom and sample time controls fan out to every curve or
 * graph, and sample time and delay are also written to the core's sample stream control.
 * Deactivate and stopping the test clear the curves.
 */
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels.Common;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.Sampling;
using System.Linq;
using System.Windows;

namespace Modules.RemModule.ViewModels.Sampling
{
  public class SamplingTestViewModel : BaseRemCoreTestViewModel
  {
    /// <summary>
    /// The arrays have two slots, indexed by ear through ToEarside and Index, so the core count
    /// must stay within two.
    /// </summary>
    private readonly SamplingGraphViewModel[] m_graphViewModel = new SamplingGraphViewModel[2];
    private readonly SamplingCurveViewModel[] m_curveViewModel = new SamplingCurveViewModel[2];
    private bool m_isFrozen;
    private bool m_useDualPlot;

    public SamplingTestViewModel(IRemViewModel remViewModel)
      : base(remViewModel, TestId.ReaSampling)
    {
      RemSettings=m_moduleController.SettingsManager.GetSetting<RemSettings>();
    }

    private void OnReferenceRmsAvailable(Earside earside, double rms)
    {
      UpdateRefRms(earside, rms);
    }

    public override bool UseDualPlot
    {
      get => m_useDualPlot;
      set
      {
        // A real change triggers UpdateDualPlot.
        if (SetProperty(value, ref m_useDualPlot))
          UpdateDualPlot();
      }
    }

    #region Base Class Overrides (BaseTestViewModel)

    public override void Activate(bool loadDefaults=true)
    {
      // Create view models
      for (var i=0; i<RemCore.CoreNumber; i++)
      {
        // The pairs are created only once and reused on later activations, so the graph settings
        // and their subscriptions carry over.
        if (m_graphViewModel[i] is null)
        {
          m_curveViewModel[i] = new SamplingCurveViewModel();
          m_graphViewModel[i] = new SamplingGraphViewModel(i.ToEarside(), m_curveViewModel[i]);
        }
        OnPropertyChanged(nameof(GraphViewModelLeft));
        OnPropertyChanged("GraphViewModelRight");
      }

      // Unsubscribing first keeps repeated activations from attaching the handler twice.
      RemCore.OnSampleStreamData -= OnSamplingDataAvailable;
      RemCore.OnSampleStreamData += OnSamplingDataAvailable;
      
      base.Activate(loadDefaults);
    }

    public override void Deactivate(bool resetTest)
    {
      // The handler is detached before the curves are cleared, so late data cannot refill them.
      // This relies on Activate having created the curves.
      RemCore.OnSampleStreamData -= OnSamplingDataAvailable;
      base.Deactivate(resetTest);

      for (var i=0; i<RemCore.CoreNumber; i++)
        m_curveViewModel[i].Clear();
    }

    protected override void CreateSidePanels()
    {
      // The controls panel is added only the first time, and the first panel is always made
      // active.
      if (m_sidePanels.Count==0)
      {
        m_sidePanels.Add(new BaseSidePanel(icon:new Common.Icons.ControlsIcon(), 
          panel:new SamplingControls(this), 
          needsKeyboardInput:false));
      }
      ActiveSidePanel=SidePanels.FirstOrDefault();
    }

    #endregion

    #region Sampling Control

    public SamplingCurveType CurveType
    {
      // The getter reads the first curve; the setter keeps every curve on the same type.
      get => m_curveViewModel[0].CurveType;
      set
      {
        if (m_curveViewModel[0].CurveType==value)
          return;
        foreach (var curveViewModel in m_curveViewModel)
          if (curveViewModel is not null)
            curveViewModel.CurveType=value;
        OnPropertyChanged();
      }
    }

    public double Zoom
    {
      // Zoom is the reciprocal of each graph's Scale: a Zoom of 4 sets Scale to 0.25, so the Y
      // range becomes -0.25..0.25.
      get => 1/m_graphViewModel[0].Scale;
      set
      {
        if (Zoom==value)
          return;
        foreach (var vm in m_graphViewModel)
          if (vm is not null)
            vm.Scale=1/value;
        OnPropertyChanged();
      }
    }

    public double SampleTime
    {
      // The getter returns 0 while the core has no FFT control or sample stream control.
      get => RemCore.FftControl?.SampleStreamControl?.SampleLength ?? 0;
      set
      {
        if (RemCore.FftControl.SampleStreamControl.SampleLength==value)
          return;
        // Each graph's X axis is stretched to the new length before the length is written to the
        // stream control.
        foreach (var vm in m_graphViewModel)
          if (vm is not null)
            vm.SampleLength=value;
        RemCore.FftControl.SampleStreamControl.SampleLength=value;
        OnPropertyChanged();
      }
    }

    public double SampleDelay
    {
      get => RemCore.FftControl?.SampleStreamControl?.SampleDelay ?? 0;
      set
      {
        if (RemCore.FftControl.SampleStreamControl.SampleDelay==value)
          return;
        RemCore.FftControl.SampleStreamControl.SampleDelay=value;
        OnPropertyChanged();
      }
    }

    //
    // The sampling view is split into two parts, controls and visualization. The freeze indicates the sampling visualization may be
    // emder frozen State. We do not want to stop sampling otherwise, even if the controls are overlayed.
    // 
    public bool IsFrozen
    {
      get => m_isFrozen;
      set => SetProperty(value, ref m_isFrozen);
    }

    /// <summary>
    /// A test can start only once the core exposes a sample stream control.
    /// </summary>
    public override bool CanStart => base.CanStart && RemCore?.FftControl?.SampleStreamControl != null;

    public override void Start(bool b)
    {
      // Every start unfreezes the view, and the flag given to base.Start is always false, whatever
      // the caller passes.
      IsFrozen=false;
      base.Start(false);
    }

    protected override void OnStarted(bool autoStop)
    {
      base.OnStarted(autoStop);
    }

    protected override void OnStopped(bool saveData)
    {
      // Stopping empties both curves and lifts the freeze.
      foreach (var curveViewModel in m_curveViewModel)
        curveViewModel?.Clear();
      IsFrozen=false;
    }

    #endregion

    #region Data Handling

    private void OnSamplingDataAvailable(Earside earside, SampleStreamPoint[] points)
    {
      // While frozen, incoming arrays are dropped, so the graphs keep the last points they
      // received.
      if (IsFrozen)
        return;

      var index=earside.Index();

      // Storing the array raises Points, which makes that ear's graph rebuild its status line.
      m_curveViewModel[index].Points=points;
    }

    #endregion

    #region Properties

    public SamplingGraphViewModel GraphViewModelLeft => m_graphViewModel[0];
    public RemSettings RemSettings { get; }

    #endregion

    #region Commands

    #region Base Class Overrides (BaseRemCoreTestViewModel)

    public override bool CommandExecuter(Commands command)
    {
      switch (command)
      {
        case Commands.REMInteractiveSampleCurveType: 
          // Toggling goes through CurveType, so both ears switch together, unlike the per graph
          // toggle command; all other commands are handled by the base class.
          CurveType=CurveType==SamplingCurveType.Probe ? SamplingCurveType.Reference : SamplingCurveType.Probe; 
          return true;

        default:
          return base.CommandExecuter(command);
      }
    }

    #endregion

    #endregion

    protected override FrameworkElement GenerateView()
    {
      return new SamplingTestView(this);
    }
  }
}
