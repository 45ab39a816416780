/*
 * Builds the audiogram shown to the patient from the tone audiometry data of the current Aud
 * session. A filtered view keeps only AC, BC and MCL/UCL curves, and a converting collection turns
 * each into a curve view model. Earlier Aud sessions of the selected client become overlay session
 * view models with colors cycled from a fixed list. Their visibility and highlight changes are
 * relayed into a separate overlay curve collection. Assigning DataSet rebinds the filter and
 * rebuilds the overlays, and Dispose detaches the filter and disposes the overlays and the three
 * graphs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.ElvaNia.Module.ViewModels.Aud;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.AudModule.ViewModels.Tone
{
  public class PatientAudiogramViewModel : SimpleBaseViewModel, IWindowViewModel, IAudiometryDataViewModel
  {
    #region Member Variables

    /// <summary>
    /// Index order matches LeftAudiogram, RightAudiogram and BothAudiogram; Dispose nulls the
    /// entries, which is why UpdateShowAudiograms checks for null.
    /// </summary>
    readonly AudiogramGraphViewModel[] m_audiogramGraphViewModels;
    readonly FilteredObservableCollection<AudiometryCurveData> m_filteredAudiogramCurveData;
    readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>
      m_audiogramCurveViewModels;
    /// <summary>
    /// Holds the curve view models of the overlay sessions that are currently visible, filled and
    /// emptied by the overlay PropertyChanged handler.
    /// </summary>
    readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels;
    protected readonly IModuleController m_moduleController;
    readonly List<Color> m_overlayColors;

    /// <summary>
    /// Null means the overlays have not been loaded; LoadOverlaySessions builds the list only while
    /// it is null, and UpdateSessions resets it to null.
    /// </summary>
    private IList<AudiometrySessionOverlayViewModel> m_overlaySessionViewModels;
    
    public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels =>
      m_audiogramCurveViewModels;

    public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels =>
      m_overlayAudiogramCurveViewModels;    

    public IObservableCollection<TinnitusPoint> TinnitusPoints { get; }

    public IList<AudiometrySessionOverlayViewModel> OverlaySessionViewModels => m_overlaySessionViewModels;

    readonly AudioSymbolsViewModel m_audioSymbolsViewModel;
    AudiometryDataSet m_dataSet;
    private bool m_showAudiograms = true;
    public AudSettings AudSettings { get; }
    public GeneralSettings GeneralSettings { get; }
    public AudiometryViewSettings AudiometryViewSettings => AudSettings.PatientViewSettings;

    public AudiogramGraphViewModel LeftAudiogram => m_audiogramGraphViewModels[0];
    public AudiogramGraphViewModel RightAudiogram => m_audiogramGraphViewModels[1];
    public AudiogramGraphViewModel BothAudiogram => m_audiogramGraphViewModels[2];
    public AudioSymbolsViewModel AudioSymbolsViewModel => m_audioSymbolsViewModel;

    public AudiometryDataSet DataSet
    {
      get => m_dataSet;
      set
      {
        // UpdateSessions runs on every assignment, even of the same data set, so the overlays are
        // rebuilt each time.
        if (SetProperty(value, ref m_dataSet))
          m_filteredAudiogramCurveData.BaseObservableCollection = m_dataSet;

        UpdateSessions();
      }
    }

    public void UpdateSessions()
    {
      // Clearing the curves and nulling the list lets LoadOverlaySessions rebuild from scratch;
      // the notification lets bindings pick up the new list.
      m_overlayAudiogramCurveViewModels.Clear();
      m_overlaySessionViewModels = null;
      LoadOverlaySessions();
      OnPropertyChanged(nameof(OverlaySessionViewModels));
    }

    private void LoadOverlaySessions()
    {
      // The lock covers only the null check and creation of the list, so a later call returns
      // early once the list exists.
      lock (this)
      {
        if (m_overlaySessionViewModels != null)
          return;

        m_overlaySessionViewModels = new List<AudiometrySessionOverlayViewModel>();
      }

      m_overlayAudiogramCurveViewModels.Clear();

      // Without a selected client the overlay list stays empty but non-null.
      if (m_moduleController.Database.SelectedClient == null)
        return;

      int i = 0;
      // First throws if the module has no Aud session.
      ISession currentAudSession = m_moduleController.Sessions.First(s => s.ModuleId == ModuleId.Aud);

      // Keeps the client's Aud sessions, other than the current one, whose first tone audiometry
      // entry has at least one curve, newest first.
      foreach (ISession session in m_moduleController.Database.SelectedClient.Sessions
        .Where(s =>
          s.ModuleId == ModuleId.Aud &&
          s.Any(d => d.TestId == TestId.ToneAudiometry) &&
          ((IEnumerable<AudiometryCurveData>) s.First(d => d.TestId == TestId.ToneAudiometry)).Any(curve => s != currentAudSession))
        .OrderByDescending(n => n.CreationDate))
      {
        AudiometrySessionOverlayViewModel viewModel = new(session, AudSettings, null)
        {
          OverrideColor = m_overlayColors[i]
        };
        viewModel.PropertyChanged += OnOverlayAudiometrySessionViewModelPropertyChanged;

        m_overlaySessionViewModels.Add(viewModel);
        // Cycles through the colors: with three colors, the fourth session gets index 3 % 3 = 0
        // and is gray again.
        i = (i + 1) % m_overlayColors.Count;
      }
    }

    void OnOverlayAudiometrySessionViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (sender is AudiometrySessionOverlayViewModel viewModel)
      {
        switch (args.PropertyName)
        {
          case nameof(AudiometrySessionOverlayViewModel.IsVisible):
            // Adds or removes each of the session's curve view models so only visible sessions are
            // drawn as overlays.
            if (viewModel.IsVisible)
            {
              foreach (AudiogramLegendViewModel legendViewModel in viewModel.Curves)
                m_overlayAudiogramCurveViewModels.Add(legendViewModel.AudiogramCurveViewModel);
            }
            else
            {
              foreach (AudiogramLegendViewModel legendViewModel in viewModel.Curves)
                m_overlayAudiogramCurveViewModels.Remove(legendViewModel.AudiogramCurveViewModel);
            }
            break;

          case nameof(AudiometrySessionOverlayViewModel.IsHighlighted):
            // Copies the session's highlight state to each of its curves.
            foreach (AudiogramLegendViewModel curve in viewModel.Curves)
              curve.CurveViewModel.IsHighlighted = viewModel.IsHighlighted;
            break;
        }
      }
    }

    AudiogramCurveViewModel CreateAudiogramCurveViewModel(AudiometryCurveData curve) => new
      (
      curve,
      AudSettings,
      AudiometryViewSettings
      );
    /// <summary>
    /// Sets HideAudiogramCurves to the inverse of ShowAudiograms on each graph that has not been
    /// disposed.
    /// </summary>
    private void UpdateShowAudiograms()
    {
      foreach (AudiogramGraphViewModel graph in m_audiogramGraphViewModels)
      {
        if (graph != null)
          graph.HideAudiogramCurves = !ShowAudiograms;
      }
    }

    public bool ShowAudiograms
    {
      get => m_showAudiograms;
      set
      {
        if (SetProperty(value, ref m_showAudiograms))
          UpdateShowAudiograms();
      }
    }

    public Type WindowsType => typeof (Views.Tone.PatientAudiogramView);

    #endregion

    #region Constructor & Initialization

    /// <summary>
    /// Shows the audiogram of the current audiometry session to the patient: its air and bone
    /// curves and its MCL/UCL curves, with the earlier sessions as overlays and the tinnitus
    /// points of the current tinnitus session.
    /// </summary>
    public PatientAudiogramViewModel(IModuleController moduleController)
    {
      m_moduleController = moduleController;
      AudSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
      GeneralSettings = moduleController.SettingsManager.GetSetting<GeneralSettings>();
      m_overlayColors = new List<Color> { Colors.Gray, Colors.DarkGray, Colors.SlateGray };

      // The source starts as null and is set through DataSet; curves whose transducer data is
      // missing can pass only through the MCL/UCL test.
      m_filteredAudiogramCurveData = new FilteredObservableCollection<AudiometryCurveData>(null,
        curve => curve != null && (curve.TransducerData?.Transducer?.Type == TransducerType.AC ||
                                   curve.TransducerData?.Transducer?.Type == TransducerType.BC ||
                                   curve.ThresholdType.IsMclUcl()));
      // Each curve that passes the filter gets its own view model from
      // CreateAudiogramCurveViewModel.
      m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(
        m_filteredAudiogramCurveData, CreateAudiogramCurveViewModel);
      m_overlayAudiogramCurveViewModels = new ObservableCollection<AudiogramCurveViewModel>();
      // Null when there is no Tinnitus session, no tinnitus entry, or the entry is not a
      // TinnitusDataSet.
      TinnitusPoints = moduleController.Sessions.FirstOrDefault(s => s.ModuleId == ModuleId.Tinnitus)?
        .FirstOrDefault(d => d.TestId == TestId.Tinnitus) as TinnitusDataSet;
      m_audioSymbolsViewModel = new AudioSymbolsViewModel();

      // Each graph gets the ear side derived from its index and a reference to this view model.
      m_audiogramGraphViewModels = new AudiogramGraphViewModel[3];
      for (int i = 0; i < m_audiogramGraphViewModels.Length; i++)
        m_audiogramGraphViewModels[i] = new AudiogramGraphViewModel(i.ToEarside(), this);

      // Assigned through the property so the filter gets its source and the overlays load; First
      // throws if there is no Aud session, and the cast gives null when there is no tone
      // audiometry data set.
      DataSet = moduleController.Sessions.First(s => s.ModuleId == ModuleId.Aud)
        .FirstOrDefault(d => d.TestId == TestId.ToneAudiometry) as AudiometryDataSet;
    }

    public override void Dispose()
    {
      // Clearing the filter's source detaches both curve collections from the data set.
      if (m_filteredAudiogramCurveData != null)
        m_filteredAudiogramCurveData.BaseObservableCollection = null;

      if (m_overlaySessionViewModels != null)
      {
        foreach (AudiometrySessionOverlayViewModel session in m_overlaySessionViewModels)
          session.Dispose();
      }

      // Each graph is disposed and its slot nulled, so ShowAudiograms changes after disposal skip
      // it.
      for (int i = 0; i < m_audiogramGraphViewModels.Length; i++)
      {
        m_audiogramGraphViewModels[i]?.Dispose();
        m_audiogramGraphViewModels[i] = null;
      }
    }

    #endregion
  }
}
