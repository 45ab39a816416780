/*
 * Backs a graph of attack and release curves: it shows the data view model's curves filtered by
 * ear side and builds the axis values the view binds to, level lines on Y and time ticks on X,
 * each with a separate set for labels. The Y range comes from StartY and RangeY and is rebuilt
 * when either changes or when the graph height crosses a label limit; the time range is refitted
 * to the curves whenever curves are added. Mouse commands highlight the shown curve nearest the
 * pointer and snap CursorPosition to its points, using a distance function the view supplies
 * through SetDistanceCalculator. Wheel and touch scrolling shift StartY.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.ViewModels.Hit.AttackRelease
{
    public class AttackReleaseGraphViewModel : DependencyObject, INotifyPropertyChanged, IHitGraphViewModel, IObservableGraphSize
    {
        #region Fields
        private Earside m_earside;
        private readonly IAttackReleaseDataViewModel m_arDataViewModel;
        /// <summary>
        /// Defaults give a visible level range of 50 to 130.
        /// </summary>
        private int m_startY = 50;
        private int m_rangeY = 80;
        private int m_minY;
        private int m_maxY;
        private readonly AsyncObservableCollection<int> m_levels = new AsyncObservableCollection<int>();
        private readonly AsyncObservableCollection<int> m_levelsToPrint = new AsyncObservableCollection<int>();
        /// <summary>
        /// Graph width at which UpdateTimeIntervals is rerun when crossed.
        /// </summary>
        private const int m_hidelabellimitfreq = 250;
        /// <summary>
        /// Graph height at which the label level spacing switches between 20 and 10.
        /// </summary>
        private const int m_hideLabelLimitLevel = 200;
        private double m_minTime;
        private double m_maxTime = 1000;
        private double m_scrollDelta;
        private readonly AsyncObservableCollection<double> m_timeIntervals = new AsyncObservableCollection<double>();
        private readonly AsyncObservableCollection<double> m_timeIntervalsToPrint = new AsyncObservableCollection<double>();
        private AttackReleaseCurveViewModel m_currentArCurveViewModel;
        private readonly int m_levelStep = 5;
        private readonly FilteredObservableCollection<AttackReleaseCurveViewModel> m_arCurveViewModels;
        private Point m_mousePosition;
        private Point m_cursorPosition;
        private AttackReleaseCurveViewModel m_highlightedCurveVm;
        /// <summary>
        /// The attack or release list of the highlighted curve that was nearest at mouse-down;
        /// cursor snapping searches only this list.
        /// </summary>
        private IList<Point> m_highlightedPoints;
        /// <summary>
        /// Distance between two points given as (x1, y1, x2, y2), supplied by the view; hit testing
        /// calls it without a null check, so it must be set before any non-empty list is searched.
        /// </summary>
        private Func<double, double, double, double, double> m_distanceCalculator;
        private double m_actualWidth;
        private double m_actualHeight;
        private bool m_isIcon;
        private bool m_isPrinting;
        #endregion

        #region Constructors
        /// <summary>
        /// Axis values are built before the filtered collection exists, from the default Y and time
        /// range fields.
        /// </summary>
        public AttackReleaseGraphViewModel(Earside earside, IAttackReleaseDataViewModel arDataViewModel, bool asIcon = false)
        {
            m_earside = earside;
            m_arDataViewModel = arDataViewModel;
            IsIcon = asIcon;

            LeftDownCommand = new GenericManualCommand<Point>(MouseLeftDown);
            LeftUpCommand = new GenericManualCommand<Point>(MouseLeftUp);

            UpdateLevels();
            UpdateTimeIntervals();

            // The filter reads the m_earside field each time it runs: curves marked Both always
            // pass, and others pass when the current side includes theirs.
            m_arCurveViewModels = new FilteredObservableCollection<AttackReleaseCurveViewModel>(m_arDataViewModel.AttackReleaseCurveViewModels,
                model => model.Earside == Earside.Both || m_earside.Includes(model.Earside));
            m_arCurveViewModels.CollectionChanged += OnCurveViewModelsCollectionChanged;
            m_arDataViewModel.PropertyChanged += OnAttackReleaseDataViewModelPropertyChanged;

            StartY = 50;
        }
        #endregion

        #region Properties
        private IObservableCollection<AttackReleaseCurveViewModel> CurveViewModels
        {
            get { return m_arCurveViewModels; }
        }

        public IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels
        {
            get { return m_arCurveViewModels; }
        }

        /// <summary>
        /// Only notifications carrying new items refit the time range; removals leave it unchanged.
        /// </summary>
        private void OnCurveViewModelsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                UpdateTimeRange();
            }
        }

        /// <summary>
        /// Each filtered curve, shown or not, receives startTime and finishTime by reference; a
        /// value still at its sentinel afterwards falls back to 0 or 1000.
        /// </summary>
        private void UpdateTimeRange()
        {
            var startTime = double.MaxValue;
            var finishTime = double.MinValue;
            foreach (var curveViewModel in CurveViewModels)
            {
                curveViewModel.GetTimeRange(ref startTime, ref finishTime);
            }
            if (startTime == double.MaxValue)
            {
                startTime = 0;
            }
            if (finishTime == double.MinValue)
            {
                finishTime = 1000;
            }
            var range = finishTime - startTime;
            // The span is rounded up to a multiple of 10: start 3 and finish 47 give range 44 and
            // showRange 50, so MinTime = 3 - 3 = 0 and MaxTime = 3 + 50 = 53.
            var showRange = Math.Ceiling(range / 10) * 10;
            MinTime = startTime - (showRange - range) / 2;
            MaxTime = startTime + showRange;
            UpdateTimeIntervals();
        }

        /// <summary>
        /// Grid ticks use a power-of-5 step doubled until at most 20 fit; label ticks use a
        /// power-of-10 step quadrupled the same way. For the default 0 to 1000, magnitude is 3, the
        /// grid step 25 doubles to 50, giving 50 to 950 (19 ticks), and the label step 100 gives 0
        /// to 1000 (11 labels).
        /// </summary>
        private void UpdateTimeIntervals()
        {
            try
            {
                // Notifications are paused while both lists are rebuilt, and the finally block
                // turns them back on even if a step throws.
                m_timeIntervals.SuppressNotifications(true);
                m_timeIntervalsToPrint.SuppressNotifications(true);

                m_timeIntervals.Clear();
                var totalTime = MaxTime - MinTime;
                // Equals floor(log10(totalTime)), so 1000 gives 3.
                var magnitude = Math.Floor(Math.Log10(totalTime) + 1) - 1;
                double step = Math.Pow(5, magnitude) / 5;
                var start = Math.Floor(MinTime / step) * step;
                while ((MaxTime - start) / step > 20)
                {
                    step *= 2;
                }
                for (var i = start; i < MaxTime; i = i + step)
                {
                    // Grid ticks lie strictly inside the range, so no line sits on either border;
                    // the label loop below includes both ends.
                    if (i > MinTime)
                    {
                        m_timeIntervals.Add(i);
                    }
                }

                m_timeIntervalsToPrint.Clear();
                step = Math.Pow(10, magnitude) / 10;
                start = Math.Floor(MinTime / step) * step;
                while ((MaxTime - start) / step > 20)
                {
                    step *= 4;
                }
                for (var i = start; i <= MaxTime; i = i + step)
                {
                    if (i >= MinTime)
                    {
                        m_timeIntervalsToPrint.Add(i);
                    }
                }
            }
            finally
            {
                m_timeIntervals.SuppressNotifications(false);
                m_timeIntervalsToPrint.SuppressNotifications(false);
            }
        }
        private void OnAttackReleaseDataViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {

        }

        /// <summary>
        /// Matches on X only through Calc.FindClosestSorted; a negative index means nothing was
        /// found and gives null.
        /// </summary>
        private Point? FindClosestPoint(IList<Point> points, double x)
        {
            var index = Calc.FindClosestSorted(points.Count, x, i => points[i].X);
            return index >= 0 ? points[index] : (Point?)null;
        }
        /// <summary>
        /// Linear scan over all points; null points give double.MaxValue and no point, and on equal
        /// distances the first point wins.
        /// </summary>
        private double FindClosestDistance(IList<Point> points, Point point, out Point? outPoint)
        {
            var min = double.MaxValue;
            outPoint = null;
            if (points == null)
            {
                return min;
            }
            for (var i = 0; i < points.Count; i++)
            {
                var distance = m_distanceCalculator(point.X, point.Y, points[i].X, points[i].Y);
                if (distance < min)
                {
                    min = distance;
                    outPoint = points[i];
                }
            }
            return min;
        }
        private double FindClosestDistance(IList<Point> points, Point point)
        {
            return FindClosestDistance(points, point, out var dummy);
        }
        /// <summary>
        /// Returns the smaller of the attack and release distances and hands back that list; an
        /// exact tie picks the release points.
        /// </summary>
        private double FindClosestDistance(AttackReleaseCurveViewModel arCvm, Point point, out IList<Point> points)
        {
            var minAttack = FindClosestDistance(arCvm.AttackPoints, point);
            var minRelease = FindClosestDistance(arCvm.ReleasePoints, point);
            points = minAttack < minRelease ? arCvm.AttackPoints : arCvm.ReleasePoints;
            return Math.Min(minAttack, minRelease);
        }
        /// <summary>
        /// Only curves with IsShown are considered; the first curve wins a tie, and null comes back
        /// when no shown curve is closer than double.MaxValue.
        /// </summary>
        private AttackReleaseCurveViewModel FindClosestCurve(Point point, out IList<Point> points)
        {
            AttackReleaseCurveViewModel curveVm = null;
            IList<Point> outPoints = null;
            var min = double.MaxValue;
            foreach (var vm in CurveViewModels.Where(n => n.IsShown))
            {
                var distance = FindClosestDistance(vm, point, out var tempPoints);
                if (distance < min)
                {
                    min = distance;
                    outPoints = tempPoints;
                    curveVm = vm;
                }
            }
            points = outPoints;
            return curveVm;
        }

        /// <summary>
        /// Ignored while a current curve is set; otherwise the nearest curve is highlighted and the
        /// list it was nearest on is kept so later cursor updates snap to it.
        /// </summary>
        private void MouseLeftDown(Point point)
        {
            if (CurrentAttackReleaseCurveViewModel != null)
            {
                return;
            }

            m_highlightedCurveVm = FindClosestCurve(point, out m_highlightedPoints);
            if (m_highlightedCurveVm != null)
            {
                m_highlightedCurveVm.IsHighlighted = true;
                UpdateCursorPosition();
            }
        }

        /// <summary>
        /// Releasing clears the highlight and lets the cursor follow the mouse again.
        /// </summary>
        private void MouseLeftUp(Point point)
        {
            if (m_highlightedCurveVm != null)
            {
                m_highlightedCurveVm.IsHighlighted = false;
                m_highlightedCurveVm = null;
                m_highlightedPoints = null;
                UpdateCursorPosition();
            }
        }

        /// <summary>
        /// Grid levels run every m_levelStep strictly between MinY and MaxY, so 55 to 125 for the
        /// default 50 to 130. Label levels start at MinY plus MinY % 10, so a MinY of 55 starts
        /// them at 60, and they include MaxY.
        /// </summary>
        private void UpdateLevels()
        {
            MinY = m_startY;
            MaxY = m_startY + m_rangeY;
            try
            {
                m_levels.SuppressNotifications(true);
                m_levelsToPrint.SuppressNotifications(true);
                m_levels.Clear();
                m_levelsToPrint.Clear();

                // Print levels are spaced 10 apart on graphs taller than 200 and 20 apart
                // otherwise. This is why crossing m_hideLabelLimitLevel triggers a rebuild.
                var diffBetweenPrintLevels = m_actualHeight > m_hideLabelLimitLevel ? 10 : 20;

                for (var i = m_minY + m_levelStep; i < m_maxY; i += m_levelStep)
                {
                    m_levels.Add(i);
                }

                var prevLevelForPrint = m_minY + m_minY % 10;
                for (var i = prevLevelForPrint; i <= m_maxY; i += diffBetweenPrintLevels)
                {
                    m_levelsToPrint.Add(i);
                }
            }
            finally
            {
                m_levels.SuppressNotifications(false);
                m_levelsToPrint.SuppressNotifications(false);
            }
        }

        public Action<Func<double, double, double, double, double>> SetDistanceCalculator => SetDistanceCalculatorAction;

        private void SetDistanceCalculatorAction(Func<double, double, double, double, double> distanceCalculator)
        {
            m_distanceCalculator = distanceCalculator;
        }

        /// <summary>
        /// A rebuild happens only when a size crosses its limit: height going from 180 to 220
        /// rebuilds the levels with labels 10 apart, and 220 to 180 rebuilds them 20 apart; width
        /// crossing 250 reruns the time intervals. As the stored sizes start at 0, the first report
        /// at or above a limit triggers a rebuild.
        /// </summary>
        public void ActualSizeChanged(double graphWidth, double graphHeight, double actualWidth, double actualHeight)
        {
            if (graphWidth != m_actualWidth)
            {
                var updateFrequencies = (m_actualWidth < m_hidelabellimitfreq && graphWidth >= m_hidelabellimitfreq) ||
                                       (m_actualWidth > m_hidelabellimitfreq && graphWidth <= m_hidelabellimitfreq);
                m_actualWidth = graphWidth;
                if (updateFrequencies)
                {
                    UpdateTimeIntervals();
                }
            }
            if (graphHeight != m_actualHeight)
            {
                var updateLevel = (m_actualHeight < m_hideLabelLimitLevel && graphHeight >= m_hideLabelLimitLevel) ||
                                (m_actualHeight > m_hideLabelLimitLevel && graphHeight <= m_hideLabelLimitLevel);
                m_actualHeight = graphHeight;
                if (updateLevel)
                {
                    UpdateLevels();
                }
            }
        }
        #endregion

        #region Public Properties
        public Earside Earside
        {
            get { return m_earside; }
            set
            {
                if (value == m_earside)
                {
                    return;
                }
                // The new side is stored before Update so the filter sees it when the collection
                // is refreshed.
                m_earside = value;
                m_arCurveViewModels.Update();
                OnPropertyChanged();
            }
        }
        public IObservableCollection<int> Levels => m_levels;

        /// <summary>
        /// Both StartY and RangeY rebuild the level lists, and only when the value actually
        /// differs.
        /// </summary>
        public int RangeY
        {
            get { return m_rangeY; }
            set
            {
                if (SetProperty(value, ref m_rangeY))
                {
                    UpdateLevels();
                }
            }
        }

        public int StartY
        {
            get { return m_startY; }
            set
            {
                if (SetProperty(value, ref m_startY))
                {
                    UpdateLevels();
                }
            }
        }
        /// <summary>
        /// Integer division scales the wheel delta: 120 moves StartY by 10, while deltas smaller
        /// than 12 in size move nothing.
        /// </summary>
        public Action<int> MouseScroll => (delta) =>
        {
            StartY += delta / 12;
        };

        public Action<double, double> TouchScroll => Action;

        /// <summary>
        /// While set, MouseLeftDown does nothing.
        /// </summary>
        public AttackReleaseCurveViewModel CurrentAttackReleaseCurveViewModel
        {
            get { return m_currentArCurveViewModel; }
            set
            {
                SetProperty(value, ref m_currentArCurveViewModel);
            }
        }

        /// <summary>
        /// MinY and MaxY are written by UpdateLevels from StartY and RangeY; setting them directly
        /// only notifies and does not rebuild the level lists.
        /// </summary>
        public int MinY
        {
            get { return m_minY; }
            set
            {
                SetProperty(value, ref m_minY);
            }
        }

        public int MaxY
        {
            get { return m_maxY; }
            set
            {
                SetProperty(value, ref m_maxY);
            }
        }

        public bool IsStatic => IsIcon || IsPrinting;

        /// <summary>
        /// IsPrinting and IsIcon are plain flags without change notification; IsIcon is first set
        /// from the constructor argument.
        /// </summary>
        public bool IsPrinting
        {
            get { return m_isPrinting; }
            set { m_isPrinting = value; }
        }

        public bool IsIcon
        {
            get { return m_isIcon; }
            set { m_isIcon = value; }
        }

        public Point MousePosition
        {
            get { return m_mousePosition; }
            set
            {
                // Each position change re-evaluates the cursor.
                if (SetProperty(value, ref m_mousePosition))
                {
                    UpdateCursorPosition();
                }
            }
        }

        /// <summary>
        /// Without a highlight the cursor follows the mouse. With a stored point list it snaps to
        /// the point nearest in X and stays put if none is found; with no list it takes the nearer
        /// of the closest attack and release points by full distance.
        /// </summary>
        private void UpdateCursorPosition()
        {
            // Writes the Point fields in place and notifies only when the position actually moves.
            void SetCursorPosition(double x, double y)
            {
                if (m_cursorPosition.X == x && m_cursorPosition.Y == y)
                {
                    return;
                }
                m_cursorPosition.X = x;
                m_cursorPosition.Y = y;
                OnPropertyChanged(nameof(CursorPosition));
            }

            if (m_highlightedCurveVm == null)
            {
                SetCursorPosition(m_mousePosition.X, m_mousePosition.Y);
                return;
            }
            if (m_highlightedPoints != null)
            {
                var closest = FindClosestPoint(m_highlightedPoints, m_mousePosition.X);
                if (closest != null)
                {
                    SetCursorPosition(closest.Value.X, closest.Value.Y);
                    return;
                }
            }
            else
            {
                var distanceAtk = FindClosestDistance(m_highlightedCurveVm.AttackPoints, m_mousePosition, out var pointsAtk);
                var distanceRel = FindClosestDistance(m_highlightedCurveVm.ReleasePoints, m_mousePosition, out var pointsRel);
                if (distanceAtk < distanceRel)
                {
                    SetCursorPosition(pointsAtk.Value.X, pointsAtk.Value.Y);
                    return;
                }
                else
                {
                    SetCursorPosition(pointsRel.Value.X, pointsRel.Value.Y);
                    return;
                }
            }
        }

        public Point CursorPosition
        {
            get { return m_cursorPosition; }
        }

        public IObservableCollection<int> LevelsToPrint => m_levelsToPrint;

        public IObservableCollection<double> TimeIntervals => m_timeIntervals;

        public IObservableCollection<double> TimeIntervalsToPrint => m_timeIntervalsToPrint;

        public double MinTime
        {
            get { return m_minTime; }
            private set
            {
                SetProperty(value, ref m_minTime);
            }
        }

        public double MaxTime
        {
            get { return m_maxTime; }
            private set
            {
                SetProperty(value, ref m_maxTime);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Touch drags add up vertical delta; once the total exceeds 5 in size, its whole part
        /// moves StartY and the fraction is kept. Deltas 2.5, 2.5 and 1.5 reach 6.5, moving StartY
        /// by 6 and leaving 0.5. Horizontal delta is ignored.
        /// </summary>
        private void Action(double deltaX, double deltaY)
        {
            m_scrollDelta += deltaY;
            if (Math.Abs(m_scrollDelta) > 5)
            {
                var intPart = (int)m_scrollDelta;
                m_scrollDelta -= intPart;
                StartY += intPart;
            }
        }
        #endregion

        #region Commands

        public GenericManualCommand<Point> LeftDownCommand { get; set; }

        public GenericManualCommand<Point> LeftUpCommand { get; set; }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with object.Equals, so boxed values compare by value, and takes the property
        /// name from the calling setter; it returns true only on a change, which gates the
        /// follow-up rebuilds in the setters.
        /// </summary>
        private bool SetProperty<T>(T value, ref T prop, [CallerMemberName] string propName = null)
        {
            if (Equals(prop, value))
            {
                return false;
            }
            prop = value;
            OnPropertyChanged(propName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
