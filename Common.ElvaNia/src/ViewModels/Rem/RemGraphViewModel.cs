/*
 * Presents REM measurements for one earside, or both, as a graph. It filters the data view model's
 * visible, live, live bin, target, audiogram and MPO curves by the graph earside, lays out
 * frequency and level axes, and turns mouse clicks into curve highlighting or point editing. The
 * filters are re-run when the graph earside changes, and a replaced Targets collection is passed
 * into its filter. Axis labels thin out on small graphs: widths at or below 250 keep every other
 * frequency label, and heights at or below 200 print level labels every 20 instead of every 10.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.WpfGraph;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Rem;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class RemGraphViewModel : BaseRemGraphViewModel, IObservableGraphSize, IRemSpeechBananaViewModel
    {
        #region private vars

        private readonly FilteredObservableCollection<IRemCurveViewModel> m_visibleRemCurves;
        private readonly FilteredObservableCollection<IRemCurveViewModel> m_liveRemCurves;
        private readonly FilteredObservableCollection<IRemCurveViewModel> m_liveBinRemCurves;
        private readonly FilteredObservableCollection<ITargetCurveViewModel> m_targetCurves;
        private readonly FilteredObservableCollection<AudiogramCurveViewModel> m_audiogramCurves;
        private readonly FilteredObservableCollection<IRemCurveViewModel> m_mpoCurves;
        private readonly IRemDataViewModel m_remDataViewModel;
        private readonly IRemDataEdit m_remDataEdit;
        private readonly AudSettings m_audSettings;
        private bool m_showSpeechBanana;
        private bool m_showHlSpeechBanana = true;
        private bool m_showHearingLoss = true;
        private ISpeechBananaTransform m_speechBananaTransform;

        /// <summary>
        /// Last size passed to ActualSizeChanged. Both start at 0, so labels begin thinned out
        /// until a larger size arrives.
        /// </summary>
        private double m_actualWidth;
        private double m_actualHeight;

        /// <summary>
        /// The label density changes only when the graph width or height crosses one of these
        /// limits.
        /// </summary>
        private const int m_hideLabelLimitFreq = 250;
        private const int m_hideLabelLimitLevel = 200;

        #endregion

        #region constructor

        public RemGraphViewModel(
            Earside earside, 
            IRemDataViewModel remDataViewModel, 
            IEarsideController earsideController = null,
            IRemDataEdit remDataEdit = null,
            RemSettings remSettings = null, 
            AudSettings audSettings = null,
            bool asIcon = false)
            : base(earside, remSettings, earsideController, asIcon)
        {
            m_remDataViewModel  = remDataViewModel;
            m_remDataEdit       = remDataEdit;
            m_audSettings       = audSettings;

            SetFrequencies();

            m_visibleRemCurves  = new FilteredObservableCollection<IRemCurveViewModel>(
                m_remDataViewModel.VisibleRemCurves, model =>
                m_earside.Includes(model.Earside));

            // In icon mode no live collections are built, so LiveRemCurves and LiveBinRemCurves
            // return null and UpdateCurves skips them through null-conditional calls.
            if (!asIcon)
            {
                // Live curves are split by IsBins into two collections from the same source, so
                // each live curve lands in exactly one of them.
                m_liveRemCurves         = new FilteredObservableCollection<IRemCurveViewModel>(
                    m_remDataViewModel.LiveRemCurves, model =>
                    m_earside.Includes(model.Earside) && !model.IsBins);

                m_liveBinRemCurves      = new FilteredObservableCollection<IRemCurveViewModel>(
                    m_remDataViewModel.LiveRemCurves, model =>
                    m_earside.Includes(model.Earside) && model.IsBins);
            }

            // Targets with an Undefined earside are shown as well, unlike the other curve kinds.
            m_targetCurves      = new FilteredObservableCollection<ITargetCurveViewModel>(
                m_remDataViewModel.Targets, model =>
                m_earside.IncludesOrUndefined(model.Earside));
            m_audiogramCurves   = new FilteredObservableCollection<AudiogramCurveViewModel>(
                m_remDataViewModel.Audiograms, model =>
                m_earside.Includes(model.AudiometryCurveData.Earside));
            m_mpoCurves         = new FilteredObservableCollection<IRemCurveViewModel>(
                m_remDataViewModel.MpoCurves, model =>
                m_earside.Includes(model.Earside));

            if (m_remDataViewModel != null)
            {
                m_remDataViewModel.PropertyChanged  += OnRemDataViewModelPropertyChanged;
            }

            // ShowHLSpeechBanana starts true, so at first the banana is shown exactly when the Y
            // axis is flipped.
            ShowSpeechBanana = IsYFlipped && ShowHLSpeechBanana;

            UpdateLevels();
            UpdateFrameBrush();
        }

        #endregion
        #region public functions

        public override Earside Earside
        {
            get => m_earside;
            set
            {
                // An unchanged earside returns early and avoids re-filtering all six collections.
                if (value == m_earside)
                {
                    return;
                }

                base.Earside    = value;

                // Re-runs every curve filter against the new earside.
                UpdateCurves();
            }
        }
        
        #endregion
        #region private functions

        private void UpdateCurves()
        {
            m_visibleRemCurves.Update();
            m_liveRemCurves?.Update();
            m_liveBinRemCurves?.Update();
            m_targetCurves.Update();
            m_audiogramCurves.Update();
            m_mpoCurves.Update();
        }

        protected override void SetFrequencies()
        {
            // The display list stops below MaxFrequency, while the print list also includes
            // MaxFrequency itself.
            m_frequencies           = new FilteredObservableCollection<int>(m_allFrequencies, f => IncludeFrequency(f, false));
            m_frequenciesToPrint    = new FilteredObservableCollection<int>(m_allFrequenciesToPrint, f => IncludeFrequency(f, true));
        }

        private void OnRemDataViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case    nameof(IRemDataViewModel.Earside):
                    // Only the frame follows the data earside here; the curve filters depend on
                    // the graph earside alone.
                    UpdateFrameBrush();
                    break;
                case    nameof(IRemDataViewModel.Targets):
                    // The target filter is pointed at the new collection; otherwise it would keep
                    // the old one.
                    m_targetCurves.BaseObservableCollection = m_remDataViewModel.Targets;
                    break;
            }
        }

        /// <summary>
        /// For example, a height of 180 gives a label every 20 levels and a height of 300 a label
        /// every 10.
        /// </summary>
        protected override int LevelPrintStep => m_actualHeight > m_hideLabelLimitLevel ? 10 : 20;

        protected override void LeftMouseDown(Point point)
        {
            // Static graphs ignore clicks.
            if (IsStatic)
            {
                return;
            }

            // Without an editor a click selects: it may switch the data earside, then highlights
            // the visible curve nearest the point and moves the cursor there. With an editor the
            // click stores a point instead.
            if (m_remDataEdit == null)
            {
                if (!m_isSelected && m_earside != Earside.Undefined && DataEarside != Earside.Undefined)
                {
                    DataEarside = m_earside;
                }

                m_highlightedCurve  = FindClosestCurve(point, m_visibleRemCurves);
                // Nothing is highlighted and the cursor stays put when FindClosestCurve returns no
                // curve.
                if (m_highlightedCurve == null)
                {
                    return;
                }

                m_highlightedCurve.IsHighlighted    = true;

                UpdateCursorPosition();
            }
            else
            {
                // An Undefined graph edits the data view model's current earside; X is truncated
                // to an integer.
                m_remDataEdit.StorePoint(m_earside == Earside.Undefined ? m_remDataViewModel.Earside : m_earside, (int)point.X, point.Y);
            }
        }

        protected override void RightMouseDown(Point point)
        {
            if (IsStatic)
            {
                return;
            }

            // Deletes the point at the clicked X, using the same earside rule as storing; without
            // an editor nothing happens.
            m_remDataEdit?.DeletePoint(m_earside == Earside.Undefined ? m_remDataViewModel.Earside : m_earside, (int)point.X);
        }

        protected override void UpdateLevels()
        {
            // With the axis flipped, MinY is start plus range and MaxY is start, so the axis is
            // drawn inverted.
            MinY    = m_isYFlipped ? m_startY + m_rangeY : m_startY;
            MaxY    = m_isYFlipped ? m_startY : m_startY + m_rangeY;

            try
            {
                // Notifications are suppressed while both lists are cleared and refilled. The
                // finally block turns them back on even if filling throws.
                m_levels.SuppressNotifications(true, true);
                m_levelsToPrint.SuppressNotifications(true, true);
                m_levels.Clear();
                m_levelsToPrint.Clear();
            
                // Same rule as LevelPrintStep: every 10 above a height of 200, otherwise every 20.
                var step            = m_actualHeight > m_hideLabelLimitLevel ? 10 : 20;
                // Both branches walk upward from the smaller of m_minY and m_maxY, which depends
                // on whether the axis is flipped.
                if (m_minY < m_maxY)
                {
                    for (int level = m_minY + m_levelStep; level < m_maxY; level += m_levelStep)
                    {
                        m_levels.Add(level);
                    }
                    for (int level = m_minY; level <= m_maxY; level += step)
                    {
                        m_levelsToPrint.Add(level);
                    }
                }
                else
                {
                    for (int level = m_maxY + m_levelStep; level < m_minY; level += m_levelStep)
                    {
                        m_levels.Add(level);
                    }
                    for (int level = m_maxY; level <= m_minY; level += step)
                    {
                        m_levelsToPrint.Add(level);
                    }
                }
            }
            finally
            {
                // Notifications resume in the reverse order of suppression.
                m_levelsToPrint.SuppressNotifications(false, true);
                m_levels.SuppressNotifications(false, true);
            }
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurves => m_audiogramCurves;

        /// <summary>
        /// Custom built collection of REM curves that are visible for the earside of the graph.
        /// </summary>
        public IObservableCollection<IRemCurveViewModel> VisibleRemCurves => m_visibleRemCurves;

        /// <summary>
        /// Collection of MPO limit curves that are visible for the earside of the graph.
        /// </summary>
        public IObservableCollection<IRemCurveViewModel> MpoCurves => m_mpoCurves;

        /// <summary>
        /// Collection of live REM curves that are visible for the earside of the graph.
        /// Regenerated when Earside is updated.
        /// </summary>
        public IObservableCollection<IRemCurveViewModel> LiveRemCurves => m_liveRemCurves;

        /// <summary>
        /// Collection of live bin REM curves that are visible for the earside of the graph.
        /// Regenerated when Earside is updated.
        /// </summary>
        public IObservableCollection<IRemCurveViewModel> LiveBinRemCurves => m_liveBinRemCurves;

        /// <summary>
        /// Collection of stored/target REM curves that are visible for the earside of the graph.
        /// Regenerated when Earside is updated.
        /// </summary>
        public IObservableCollection<ITargetCurveViewModel> TargetCurves => m_targetCurves;

        #endregion
        #region IRemGraphViewModel

        public bool ShowHLSpeechBanana
        {
            get => m_showHlSpeechBanana;

            set
            {
                if (SetProperty(value, ref m_showHlSpeechBanana, nameof(ShowHLSpeechBanana)))
                {
                    UpdateSpeechBanana();
                }
            }
        }

        private void UpdateSpeechBanana()
        {
            // In HL mode the user toggle decides; otherwise the banana is shown whenever a
            // transform is set.
            ShowSpeechBanana    = IsHlMode ? ShowHLSpeechBanana : SpeechBananaTransform != null;
        }

        public override bool IsHlMode
        {
            get => base.IsHlMode;

            set
            {
                // Unchanged values return early, so the speech banana is not recomputed
                // needlessly.
                if (value == IsHlMode)
                {
                    return;
                }

                base.IsHlMode      = value;

                UpdateSpeechBanana();
            }
        }

        public bool ShowHearingLoss
        {
            get => m_showHearingLoss;

            set => SetProperty(value, ref m_showHearingLoss, nameof(ShowHearingLoss));
        }

        public bool ShowSpeechBanana
        {
            get => m_showSpeechBanana;

            set => SetProperty(value, ref m_showSpeechBanana, nameof(ShowSpeechBanana));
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

        #endregion
        #region IObservableGraphSize

        public void ActualSizeChanged(double graphWidth, double graphHeight, double actualWidth, double actualHeight)
        {
            if (graphWidth != m_actualWidth)
            {
                // Only crossing the 250 limit changes which frequency labels pass the filter, so
                // re-filtering is skipped otherwise. For example, going from 300 to 240
                // re-filters, while going from 300 to 280 does not.
                var updateFreq      = (m_actualWidth < m_hideLabelLimitFreq && graphWidth >= m_hideLabelLimitFreq) ||
                                      (m_actualWidth > m_hideLabelLimitFreq && graphWidth <= m_hideLabelLimitFreq);

                m_actualWidth       = graphWidth;

                // in Smaller graphs (tablet and phone) we hide the text for every odd tick of the frequency values.
                if (updateFreq)
                {
                    m_frequenciesToPrint.Update();
                    m_frequencies.Update();
                }
            }

            if (graphHeight != m_actualHeight)
            {
                // Same crossing test for the 200 height limit, which switches the level label step
                // between 10 and 20.
                var updateLvl       = (m_actualHeight < m_hideLabelLimitLevel && graphHeight >= m_hideLabelLimitLevel) ||
                                        (m_actualHeight > m_hideLabelLimitLevel && graphHeight <= m_hideLabelLimitLevel);
                
                m_actualHeight      = graphHeight;
                if (updateLvl)
                {
                    // Rebuilds both level lists with the new print step.
                    UpdateLevels();
                }
            }
        }

        #endregion
        #region IAudSettingsViewModel

        public AudSettings AudSettings => m_audSettings;
        public AudiometryGeneralSettings AudiometryGeneralSettings => m_audSettings?.AudiometryGeneralSettings;
        public AudiometryViewSettings AudiometryViewSettings => m_audSettings?.AudiometryViewSettings;

        #endregion

        /// <summary>
        /// Null when no data view model was given.
        /// </summary>
        public override ICommand ToggleCurveTypeCommand => m_remDataViewModel?.ToggleCurveTypeCommand;
        public MouseCursorHelper MouseCursorHelper => MouseCursorHelper.Instance;

        public override void Dispose()
        {
            if (m_remDataViewModel != null)
            {
                m_remDataViewModel.PropertyChanged   -= OnRemDataViewModelPropertyChanged;
            }
        }

        private bool IncludeFrequency(int f, bool includeMax)
        {
            // Positions come from the print list for both collections. For example, at a width of
            // 200 with print frequencies 125, 250, 500 and 1000, all below MaxFrequency, only 125
            // and 500 pass, as they sit at even positions. Above 250 every frequency below
            // MaxFrequency passes, and MaxFrequency itself passes only with includeMax.
            return ((includeMax ? f <= MaxFrequency : f < MaxFrequency) &&
                    (m_actualWidth > m_hideLabelLimitFreq || m_allFrequenciesToPrint.IndexOf(f) % 2 == 0));
        }
    }
}
