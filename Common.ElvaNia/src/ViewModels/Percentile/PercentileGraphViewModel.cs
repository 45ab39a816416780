/*
 * Shows percentile curves, audiogram curves and targets from a shared percentile data view model.
 * Each kind goes through a filtered collection that keeps only the items for this graph's earside.
 * The graph listens to the data view model: an earside change redraws the frame and re-runs all
 * three filters, and a new Targets collection is swapped into the target filter. The speech banana
 * is shown exactly when a transform is set. Clicking an unselected graph with a defined earside
 * makes that earside the data earside.
 */
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Data.Rem.Percentile;
using Common.Interfaces.Enums;
using System.ComponentModel;
using System.Windows;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.ModuleInterface;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;

namespace Common.ElvaNia.Module.ViewModels.Percentile
{
    public class PercentileGraphViewModel : BaseRemGraphViewModel, IRemSpeechBananaViewModel
    {
        #region private vars
        private readonly FilteredObservableCollection<PercentileCurveViewModel>         m_percentileCurveViewModels;
        private readonly FilteredObservableCollection<AudiogramCurveViewModel>          m_audiogramCurves;
        private readonly FilteredObservableCollection<ITargetCurveViewModel>            m_targetCurves;
        private readonly IPercentileDataViewModel                                       m_percentileDataViewModel;
        private readonly LsmSettings                                                    m_lsmSettings;
        private readonly AudSettings                                                    m_audSettings;
        private bool                                                                    m_showSpeechBanana;
        private ISpeechBananaTransform                                                  m_speechBananaTransform;
        #endregion

        #region constructor

        public PercentileGraphViewModel(
            Earside                     earside, 
            IPercentileDataViewModel    percentileDataViewModel,
            RemSettings                 remSettings             = null,
            LsmSettings                 lsmSettings             = null,
            AudSettings                 audSettings             = null,
            IEarsideController          earsideController       = null) 
            : base(earside, remSettings, earsideController)
        {
            m_percentileDataViewModel       = percentileDataViewModel;
            m_remSettings                   = remSettings;
            m_lsmSettings                   = lsmSettings;
            m_audSettings                   = audSettings;

            // Subscribed before the filters are built. Dispose must detach it, or the data view
            // model keeps a reference to this graph.
            m_percentileDataViewModel.PropertyChanged += OnPercentileDataViewModelPropertyChanged;

            // A curve passes when its earside matches the graph's, or when the graph is Undefined
            // and the curve matches the data view model's current earside. For example, an
            // Undefined graph with the data earside Left shows only Left curves, so this filter
            // must be re-run whenever the data earside changes.
            m_percentileCurveViewModels = new FilteredObservableCollection<PercentileCurveViewModel>(
                m_percentileDataViewModel.PercentileCurves, 
                model => model.Earside == m_earside || (model.Earside == m_percentileDataViewModel.Earside && m_earside == Earside.Undefined));
            // Targets and audiograms only use Includes on the graph earside, so they do not follow
            // the data view model's earside.
            m_targetCurves      = new FilteredObservableCollection<ITargetCurveViewModel>(
                percentileDataViewModel.Targets,
                model => m_earside.Includes(model.Earside));
            m_audiogramCurves   = new FilteredObservableCollection<AudiogramCurveViewModel>(
                percentileDataViewModel.Audiograms,
                model => m_earside.Includes(model.AudiometryCurveData.Earside));

            // Builds the level axis and the frame brush once all settings fields are assigned.
            UpdateLevels();
            UpdateFrameBrush();
        }

        #endregion
        #region public functions
        
        public PercentileSettings PercentileSettings => m_lsmSettings?.PercentileSettings;

        #endregion
        #region private functions

        private void OnPercentileDataViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case    nameof(IPercentileDataViewModel.Earside):
                    UpdateFrameBrush();
                    // Re-evaluates the filters, because the percentile filter reads the data
                    // earside.
                    UpdateCurves();
                    break;
                case    nameof(IPercentileDataViewModel.Targets):
                    // A replaced collection must be handed to the filter; otherwise the filter
                    // keeps showing the old one.
                    m_targetCurves.BaseObservableCollection = m_percentileDataViewModel.Targets;
                    break;
            }
        }

        private void UpdateCurves()
        {
            m_percentileCurveViewModels.Update();
            m_audiogramCurves.Update();
            m_targetCurves.Update(); 
        }

        #endregion
        #region IRemSpeechBananaViewModel
        
        public bool ShowSpeechBanana
        {
            get => m_showSpeechBanana;
            set => SetProperty(value, ref m_showSpeechBanana, nameof(ShowSpeechBanana));
        }

        private void UpdateSpeechBanana()
        {
            // HL mode plays no part here; the banana depends only on whether a transform is
            // present.
            ShowSpeechBanana    = SpeechBananaTransform != null;
        }

        public ISpeechBananaTransform SpeechBananaTransform
        {
            get => m_speechBananaTransform;

            set
            {
                if (SetProperty(value, ref m_speechBananaTransform, nameof(SpeechBananaTransform)))
                {
                    UpdateSpeechBanana();
                }
            }
        }

        /// <summary>
        /// Plain auto-property: it raises no change notification and has no effect on
        /// ShowSpeechBanana.
        /// </summary>
        public bool ShowHLSpeechBanana { get; set; }
        
        #endregion
        #region IAudSettingsViewModel

        public AudSettings AudSettings => m_audSettings;

        #endregion

        #region public properties
        
        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurves => m_audiogramCurves;
        public IObservableCollection<ITargetCurveViewModel> TargetCurves => m_targetCurves;

        public IObservableCollection<PercentileCurveViewModel> PercentileCurveViewModels => m_percentileCurveViewModels;

        #endregion

        protected override void LeftMouseDown(Point point)
        {
            // Only an unselected graph for a specific ear reacts, and only when the data already
            // has a defined earside. The click then switches the data earside to this graph's ear.
            if (!m_isSelected && m_earside != Earside.Undefined && DataEarside != Earside.Undefined)
            {
                DataEarside = m_earside;
            }
        }

        public override void Dispose()
        {
            // Only the subscription made in the constructor is undone here.
            m_percentileDataViewModel.PropertyChanged -= OnPercentileDataViewModelPropertyChanged;
        }
    }
}
