/*
 * Base view model of a frequency graph of hearing-instrument curves for one earside. It filters
 * the data model's visible and live curves and the target model's targets down to its earside, and
 * reruns all three filters when the side changes. Axis limits go into the base graph's MinX, MaxX,
 * MinY and MaxY. The frequency grid and label lists are rebuilt from a fixed table when
 * MaxFrequency changes or when the graph width crosses a limit. The level grid is rebuilt whenever
 * StartY, OverrideStartY or RangeY changes. Dispose removes the subscriptions to the data and test
 * models and disposes the three filtered collections.
 */
using System;
using System.ComponentModel;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    /// <summary>
    /// Frequency graph of hearing-instrument curves for one earside: the stored, live and target
    /// curves of that side, a frequency axis up to MaxFrequency, a level axis from StartY (or
    /// OverrideStartY) over RangeY, and the test's tone frequency while that is enabled.
    /// </summary>
    public abstract class BaseHitGraphViewModel : BaseGraphViewModel, IHitGraphViewModel, IObservableGraphSize, IDisposable
    {
        /// <summary>
        /// Fixed frequency table in rising order. Its first entry sets MinX, and its entries at
        /// even indices are the labels kept on a narrow graph.
        /// </summary>
        private static readonly int[] s_frequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 10000, 12500, 16000 };
        /// <summary>
        /// Width at or below which the graph counts as narrow, so only every other frequency gets a
        /// label.
        /// </summary>
        private const double c_hideLabelLimit = 250;

        protected readonly IHitDataViewModel m_hitDataViewModel;
        protected readonly IHitTestViewModel m_hitTestViewModel;
        protected readonly IHitTargetViewModel m_hitTargetViewModel;
        protected Earside m_earside;

        private readonly FilteredObservableCollection<IHitCurveViewModel> m_hitCurves;
        private readonly FilteredObservableCollection<IHitCurveViewModel> m_liveHitCurves;
        private readonly FilteredObservableCollection<ITargetCurveViewModel> m_targets;
        private readonly ObservableCollection<int> m_frequencies = new ObservableCollection<int>();
        private readonly ObservableCollection<int> m_frequenciesToPrint = new ObservableCollection<int>();
        private readonly ObservableCollection<int> m_levels = new ObservableCollection<int>();

        /// <summary>
        /// Defaults: a top frequency of 8000, and a level axis from 40 over a range of 100, so 40
        /// to 140 with grid lines every 10.
        /// </summary>
        private int m_maxFrequency = 8000;
        private bool m_isToneFrequencyEnabled;
        private double m_startY = 40;
        private double m_rangeY = 100;
        private double? m_overrideStartY;
        /// <summary>
        /// Starts at 0, so a new graph counts as narrow until ActualSizeChanged reports a wider
        /// width.
        /// </summary>
        private double m_actualWidth;

        protected BaseHitGraphViewModel(Earside earside, IHitDataViewModel hitDataViewModel, IHitTestViewModel hitTestViewModel = null, IHitTargetViewModel hitTargetViewModel = null)
        {
            m_earside = earside;
            m_hitDataViewModel = hitDataViewModel;
            m_hitTestViewModel = hitTestViewModel;
            m_hitTargetViewModel = hitTargetViewModel;

            // The filters are built even when their source model is null, and then they start with
            // a null source collection.
            m_hitCurves = new FilteredObservableCollection<IHitCurveViewModel>(m_hitDataViewModel?.VisibleHitCurves, IsOnSide);
            m_liveHitCurves = new FilteredObservableCollection<IHitCurveViewModel>(m_hitDataViewModel?.LiveHitCurves, IsOnSide);
            // Targets are matched by IncludesOrUndefined alone; unlike curves, they get no special
            // case for a negative earside.
            m_targets = new FilteredObservableCollection<ITargetCurveViewModel>(m_hitTargetViewModel?.Targets, t => m_earside.IncludesOrUndefined(t.Earside));

            if (m_hitDataViewModel != null)
                m_hitDataViewModel.PropertyChanged += OnHitDataViewModelPropertyChanged;
            if (m_hitTestViewModel != null)
                m_hitTestViewModel.PropertyChanged += OnHitTestViewModelPropertyChanged;

            // MinX stays at the lowest table frequency, 125; only MaxX follows MaxFrequency.
            m_minX = s_frequencies[0];
            m_maxX = m_maxFrequency;
            m_unitsX = Resources.Hertz;
            UpdateUnitsY();
            UpdateFrequencies();
            UpdateLevels();
        }

        /// <summary>
        /// A curve of either ear is shown on a graph of both ears; a curve of no set ear (-1) on
        /// every graph.
        /// </summary>
        private bool IsOnSide(IHitCurveViewModel curve) => curve != null && ((int)curve.Earside < 0 || m_earside.IncludesOrUndefined(curve.Earside));

        public Earside Earside
        {
            get => m_earside;
            set
            {
                // The filters are rerun only when the side actually changes.
                if (!SetProperty(value, ref m_earside))
                    return;
                m_hitCurves.Update();
                m_liveHitCurves.Update();
                m_targets.Update();
            }
        }

        public IObservableCollection<IHitCurveViewModel> HitCurves => m_hitCurves;

        public IObservableCollection<IHitCurveViewModel> LiveHitCurves => m_liveHitCurves;

        public IObservableCollection<ITargetCurveViewModel> Targets => m_targets;

        public IObservableCollection<int> Frequencies => m_frequencies;

        public IObservableCollection<int> FrequenciesToPrint => m_frequenciesToPrint;

        public IObservableCollection<int> Levels => m_levels;

        public int MaxFrequency
        {
            get => m_maxFrequency;
            set
            {
                if (!SetProperty(value, ref m_maxFrequency))
                    return;
                // A new MaxFrequency moves the axis end and rebuilds the grid and label lists.
                MaxX = m_maxFrequency;
                UpdateFrequencies();
            }
        }

        public bool IsToneFrequencyEnabled
        {
            get => m_isToneFrequencyEnabled;
            set => SetProperty(value, ref m_isToneFrequencyEnabled);
        }

        /// <summary>
        /// The frequency of the running test's tone, or null without a test.
        /// </summary>
        public int? ToneFrequency => m_hitTestViewModel?.Frequency;

        public double StartY
        {
            get => m_startY;
            set
            {
                if (SetProperty(value, ref m_startY))
                    UpdateLevels();
            }
        }

        public double RangeY
        {
            get => m_rangeY;
            set
            {
                if (SetProperty(value, ref m_rangeY))
                    UpdateLevels();
            }
        }

        /// <summary>
        /// A fixed bottom of the level axis that StartY no longer moves, e.g. 0 for a graph whose
        /// bars stand on zero.
        /// </summary>
        public double? OverrideStartY
        {
            get => m_overrideStartY;
            set
            {
                if (SetProperty(value, ref m_overrideStartY))
                    UpdateLevels();
            }
        }

        private void UpdateLevels()
        {
            // OverrideStartY pins the bottom of the axis; StartY is still stored but then has no
            // effect on the axis.
            MinY = m_overrideStartY ?? m_startY;
            MaxY = MinY + m_rangeY;
            using (new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(m_levels))
            {
                m_levels.Clear();
                // Grid levels start at the first multiple of 10 at or above MinY and stop at MaxY.
                // For example, MinY 35 with RangeY 100 gives 40, 50 and so on up to 130.
                for (var level = (int)Math.Ceiling(MinY / 10) * 10; level <= MaxY; level += 10)
                    m_levels.Add(level);
            }
        }

        /// <summary>
        /// Grid lines below MaxFrequency; labels up to it, every other one on a narrow graph.
        /// </summary>
        private void UpdateFrequencies()
        {
            using (new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(m_frequencies))
            using (new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(m_frequenciesToPrint))
            {
                m_frequencies.Clear();
                m_frequenciesToPrint.Clear();
                for (var i = 0; i < s_frequencies.Length; i++)
                {
                    var f = s_frequencies[i];
                    // Grid lines use a strict comparison, so no line is drawn at the axis end,
                    // while a label may sit there. For example, MaxFrequency 8000 gives lines up
                    // to 6000 and labels up to 8000; on a narrow graph the labels are 125, 500,
                    // 1000, 2000, 4000 and 8000.
                    if (f < m_maxFrequency)
                        m_frequencies.Add(f);
                    if (f <= m_maxFrequency && (m_actualWidth > c_hideLabelLimit || i % 2 == 0))
                        m_frequenciesToPrint.Add(f);
                }
            }
        }

        private void UpdateUnitsY()
        {
            // Without a data model the unit is plain dB. Otherwise it is the short localized curve
            // type, then a thin space, then dB in brackets.
            UnitsY = m_hitDataViewModel == null ? Resources.dB
                : EnumLocalizationConverter.Convert(m_hitDataViewModel.CurveType, "short") + "\u2009(" + Resources.dB + ")";
        }

        public void ActualSizeChanged(double graphWidth, double graphHeight, double actualWidth, double actualHeight)
        {
            // Only graphWidth is used. The label list is rebuilt only when the width crosses
            // c_hideLabelLimit, not on every resize.
            var wasNarrow = m_actualWidth <= c_hideLabelLimit;
            m_actualWidth = graphWidth;
            if (wasNarrow != m_actualWidth <= c_hideLabelLimit)
                UpdateFrequencies();
        }

        private void OnHitDataViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IHitDataViewModel.CurveType):
                    UpdateUnitsY();
                    break;
                case nameof(IHitDataViewModel.VisibleHitCurves):
                    // A replaced source collection is handed to the existing filter instead of
                    // creating a new one.
                    m_hitCurves.BaseObservableCollection = m_hitDataViewModel.VisibleHitCurves;
                    break;
                case nameof(IHitDataViewModel.LiveHitCurves):
                    m_liveHitCurves.BaseObservableCollection = m_hitDataViewModel.LiveHitCurves;
                    break;
            }
        }

        private void OnHitTestViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // ToneFrequency reads the test model directly, so only its change event has to be
            // raised.
            if (args.PropertyName == nameof(IHitTestViewModel.Frequency))
                OnPropertyChanged(nameof(ToneFrequency));
        }

        /// <summary>
        /// Both subscriptions are removed and the three filtered collections are disposed.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_hitDataViewModel != null)
                m_hitDataViewModel.PropertyChanged -= OnHitDataViewModelPropertyChanged;
            if (m_hitTestViewModel != null)
                m_hitTestViewModel.PropertyChanged -= OnHitTestViewModelPropertyChanged;
            m_hitCurves.Dispose();
            m_liveHitCurves.Dispose();
            m_targets.Dispose();
        }
    }
}
