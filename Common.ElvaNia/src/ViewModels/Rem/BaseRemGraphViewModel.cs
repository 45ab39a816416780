/*
 * Holds what the REM graphs of one earside share. Frequency ticks are filtered by MaxFrequency,
 * and level ticks are built from StartY, RangeY and HL mode. A frame brush is chosen from the
 * graph's ear and the ear reported by an optional earside controller. A cursor follows the mouse.
 * Mouse presses arrive through three commands whose handlers subclasses override; the base class
 * itself only ends a highlight on left release. While a curve is highlighted, each MousePosition
 * change snaps CursorPosition to that curve's nearest point, under a distance measure the view can
 * replace. Dispose removes the controller subscription taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// Base of the REM graphs of one earside: the frequency axis up to MaxFrequency, the level axis
    /// from StartY over RangeY (upside down in HL mode), the frame colour of the ear, and the mouse:
    /// a left press picks the nearest curve and the cursor snaps to its points while it is held.
    /// </summary>
    public abstract class BaseRemGraphViewModel : PropertyChangeHelper, IDisposable
    {
        #region Fields

        /// <summary>
        /// This list is static, so every graph instance filters the same list. MinX is its first
        /// entry, 125.
        /// </summary>
        protected static readonly ObservableCollection<int> m_allFrequencies = new ObservableCollection<int>
        {
            125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 10000, 12500, 16000
        };

        /// <summary>
        /// This is a separate list for printing, with the same values. SetFrequencies filters it to
        /// include MaxFrequency itself, while the screen list stops below it.
        /// </summary>
        protected static readonly ObservableCollection<int> m_allFrequenciesToPrint = new ObservableCollection<int>
        {
            125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 10000, 12500, 16000
        };

        protected FilteredObservableCollection<int> m_frequencies;
        protected FilteredObservableCollection<int> m_frequenciesToPrint;
        protected readonly ObservableCollection<int> m_levels = new ObservableCollection<int>();
        protected readonly ObservableCollection<int> m_levelsToPrint = new ObservableCollection<int>();

        protected Earside m_earside;
        protected RemSettings m_remSettings;
        protected readonly IEarsideController m_earsideController;
        protected bool m_isSelected;
        protected bool m_isYFlipped;
        protected bool m_isHlMode;
        protected bool m_asIcon;
        protected bool m_isPrinting;
        protected int m_startY;
        /// <summary>
        /// By default the level axis spans 120 dB, with a grid line every 5 dB (m_levelStep).
        /// </summary>
        protected int m_rangeY = 120;
        protected int m_minY;
        protected int m_maxY;
        protected int m_levelStep = 5;
        /// <summary>
        /// Used when no measurement settings are given; the constructor replaces it from the
        /// settings before the frequency filters are built.
        /// </summary>
        protected int m_maxFrequency = 8000;
        protected RemCurveType m_curveTypeUnits = RemCurveType.Spl;
        private string m_unitsY;
        protected IRemCurveViewModel m_highlightedCurve;
        protected Point m_mousePosition;
        protected Point m_cursorPosition;
        private Brush m_frameBrush;
        /// <summary>
        /// Replaced through SetDistanceCalculator; passing null there restores DefaultDistance.
        /// </summary>
        private Func<double, double, double, double, double> m_distanceCalculator = DefaultDistance;

        #endregion

        protected BaseRemGraphViewModel(Earside earside, RemSettings remSettings = null, IEarsideController earsideController = null, bool asIcon = false)
        {
            m_earside = earside;
            m_remSettings = remSettings;
            m_asIcon = asIcon;
            m_earsideController = earsideController;
            // The settings' MaxFrequency must be taken before SetFrequencies below, whose filters
            // read m_maxFrequency.
            if (m_remSettings?.MeasurementSettings != null)
                m_maxFrequency = m_remSettings.MeasurementSettings.MaxFrequency;

            // The controller must also implement INotifyPropertyChanged; otherwise this cast
            // throws InvalidCastException.
            if (m_earsideController != null)
                ((INotifyPropertyChanged)m_earsideController).PropertyChanged += OnEarsideControllerPropertyChanged;

            LeftDownCommand = new GenericManualCommand<Point>(LeftMouseDown);
            LeftUpCommand = new GenericManualCommand<Point>(LeftMouseUp);
            RightDownCommand = new GenericManualCommand<Point>(RightMouseDown);

            // SetFrequencies is virtual and is called from the constructor, so an override runs
            // before the body of the derived constructor and cannot rely on fields that body sets.
            SetFrequencies();
            // Uses the same rule as UpdateFrameBrush. FrameBrush itself stays null until
            // UpdateFrameBrush first runs, on an Earside change or a controller Earside change.
            m_isSelected = m_earside == Earside.Undefined || m_earside == DataEarside || DataEarside == Earside.Undefined;
        }

        #region Earside

        public virtual Earside Earside
        {
            get => m_earside;
            set
            {
                if (SetProperty(value, ref m_earside))
                    UpdateFrameBrush();
            }
        }

        /// <summary>
        /// The ear the data is measured on; without a controller -1, which matches no ear.
        /// </summary>
        protected Earside DataEarside
        {
            // Without a controller, the setter below does nothing, and the getter keeps returning
            // Undefined.
            get => m_earsideController?.Earside ?? Earside.Undefined;
            set
            {
                if (m_earsideController != null)
                    m_earsideController.Earside = value;
            }
        }

        public bool IsSelected => m_isSelected;

        public Brush FrameBrush
        {
            get => m_frameBrush;
            private set => SetProperty(value, ref m_frameBrush);
        }

        /// <summary>
        /// A graph of one ear is selected while its ear is the data ear; a graph of both ears takes
        /// the colour of the data ear.
        /// </summary>
        protected void UpdateFrameBrush()
        {
            // A graph of Left while the data ear is Right is not selected. A graph of Undefined,
            // or any graph while the data ear is Undefined, is selected.
            m_isSelected = m_earside == Earside.Undefined || m_earside == DataEarside || DataEarside == Earside.Undefined;
            OnPropertyChanged(nameof(IsSelected));
            // Icon and print graphs keep their current brush, and only IsSelected is refreshed.
            if (IsStatic)
                return;
            // A graph of both ears takes the data ear's colour. If the data ear is also Undefined,
            // it falls to the both-ears keys.
            var side = m_earside == Earside.Undefined ? DataEarside : m_earside;
            string key;
            switch (side)
            {
                case Earside.Left:
                    key = m_isSelected ? "LeftEarBrush" : "LeftEarInactiveBrush";
                    break;
                case Earside.Right:
                    key = m_isSelected ? "RightEarBrush" : "RightEarInactiveBrush";
                    break;
                // Covers Undefined and any value other than Left and Right.
                default:
                    key = m_isSelected ? "BothEarsBrush" : "BothEarsInactiveBrush";
                    break;
            }
            FrameBrush = SuiteProps.ResourceBrush(key);
        }

        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Other controller properties are ignored.
            if (args.PropertyName == nameof(IEarsideController.Earside))
                UpdateFrameBrush();
        }

        #endregion

        #region Settings and display state

        public RemSettings RemSettings
        {
            get => m_remSettings;
            set => SetProperty(value, ref m_remSettings);
        }

        public bool IsIcon
        {
            get => m_asIcon;
            set
            {
                if (SetProperty(value, ref m_asIcon))
                    OnPropertyChanged(nameof(IsStatic));
            }
        }

        public bool IsPrinting
        {
            get => m_isPrinting;
            set
            {
                if (SetProperty(value, ref m_isPrinting))
                    OnPropertyChanged(nameof(IsStatic));
            }
        }

        /// <summary>
        /// Icon and print graphs do not react to the mouse.
        /// </summary>
        public bool IsStatic => m_asIcon || m_isPrinting;

        /// <summary>
        /// The curve type whose unit the level axis shows.
        /// </summary>
        public RemCurveType CurveTypeUnits
        {
            get => m_curveTypeUnits;
            set
            {
                if (SetProperty(value, ref m_curveTypeUnits))
                    OnPropertyChanged(nameof(UnitsY));
            }
        }

        /// <summary>
        /// The level axis unit: as set, else the curve type's short name with dB.
        /// </summary>
        public string UnitsY
        {
            // With nothing set, the unit is composed from the curve type's short name, a thin
            // space and "(dB)". Setting null returns to the composed text. A change of
            // CurveTypeUnits raises UnitsY even while a set text overrides it.
            get => m_unitsY ?? EnumLocalizationConverter.Convert(m_curveTypeUnits, "short") + "\u2009(" + Resources.dB + ")";
            set => SetProperty(value, ref m_unitsY);
        }

        /// <summary>
        /// HL mode draws the levels as an audiogram does, growing downwards.
        /// </summary>
        public virtual bool IsHlMode
        {
            get => m_isHlMode;
            set
            {
                if (!SetProperty(value, ref m_isHlMode))
                    return;
                // The Y flip has no setter of its own; it always follows HL mode and takes effect
                // through UpdateLevels.
                m_isYFlipped = m_isHlMode;
                OnPropertyChanged(nameof(IsYFlipped));
                UpdateLevels();
            }
        }

        public bool IsYFlipped => m_isYFlipped;

        public virtual ICommand ToggleCurveTypeCommand => null;

        #endregion

        #region Axes

        public int MaxFrequency
        {
            get => m_maxFrequency;
            set
            {
                // An unchanged value returns early, so the filters are not re-run.
                if (!SetProperty(value, ref m_maxFrequency))
                    return;
                // Update re-applies filters that read m_maxFrequency, so the ticks follow the new
                // limit.
                m_frequencies?.Update();
                m_frequenciesToPrint?.Update();
                OnPropertyChanged(nameof(MaxX));
            }
        }

        public int MinX => m_allFrequencies.First();

        public int MaxX => m_maxFrequency;

        public int StartY
        {
            get => m_startY;
            set
            {
                if (SetProperty(value, ref m_startY))
                    UpdateLevels();
            }
        }

        public int RangeY
        {
            get => m_rangeY;
            set
            {
                if (SetProperty(value, ref m_rangeY))
                    UpdateLevels();
            }
        }

        public int MinY
        {
            get => m_minY;
            protected set => SetProperty(value, ref m_minY);
        }

        public int MaxY
        {
            get => m_maxY;
            protected set => SetProperty(value, ref m_maxY);
        }

        public IObservableCollection<int> Frequencies => m_frequencies;

        public IObservableCollection<int> FrequenciesToPrint => m_frequenciesToPrint;

        public IObservableCollection<int> Levels => m_levels;

        public IObservableCollection<int> LevelsToPrint => m_levelsToPrint;

        /// <summary>
        /// Distance between printed level labels.
        /// </summary>
        protected virtual int LevelPrintStep => 10;

        protected virtual void SetFrequencies()
        {
            // Screen ticks leave out MaxFrequency itself, the end of the axis, but print labels
            // keep it. With 8000, the screen ticks end at 6000 and the print labels at 8000.
            m_frequencies = new FilteredObservableCollection<int>(m_allFrequencies, f => f < m_maxFrequency);
            m_frequenciesToPrint = new FilteredObservableCollection<int>(m_allFrequenciesToPrint, f => f <= m_maxFrequency);
        }

        /// <summary>
        /// Sets MinY and MaxY from StartY and RangeY and rebuilds the level lines (both ends left
        /// out) and labels (both ends kept).
        /// </summary>
        protected virtual void UpdateLevels()
        {
            // In HL mode MinY and MaxY swap, so the axis binding sees the top as StartY + RangeY.
            // For example, StartY 0 and RangeY 120 give MinY 120 and MaxY 0 in HL mode.
            MinY = m_isYFlipped ? m_startY + m_rangeY : m_startY;
            MaxY = m_isYFlipped ? m_startY : m_startY + m_rangeY;
            // low and high undo the swap, so the tick lists are the same in both modes. For
            // example, 0 and 120 give lines at 5, 10 and so on up to 115, and labels at 0, 10 and
            // so on up to 120.
            var low = Math.Min(m_minY, m_maxY);
            var high = Math.Max(m_minY, m_maxY);
            using (new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(m_levels, true))
            using (new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(m_levelsToPrint, true))
            {
                m_levels.Clear();
                m_levelsToPrint.Clear();
                // The end points are left out here because the axis edges already draw them.
                for (var level = low + m_levelStep; level < high; level += m_levelStep)
                    m_levels.Add(level);
                // Steps by LevelPrintStep from low, so high gets a label only when the range is a
                // multiple of that step.
                for (var level = low; level <= high; level += LevelPrintStep)
                    m_levelsToPrint.Add(level);
            }
        }

        #endregion

        #region Mouse

        public GenericManualCommand<Point> LeftDownCommand { get; }
        public GenericManualCommand<Point> LeftUpCommand { get; }
        public GenericManualCommand<Point> RightDownCommand { get; }

        /// <summary>
        /// Lets the view set how a distance between two graph points is measured (x1, y1, x2, y2).
        /// </summary>
        public Action<Func<double, double, double, double, double>> SetDistanceCalculator => calculator => m_distanceCalculator = calculator ?? DefaultDistance;

        /// <summary>
        /// One octave counts as much as 10 dB.
        /// </summary>
        private static double DefaultDistance(double x1, double y1, double x2, double y2)
        {
            // Frequencies are compared on a log scale, with one octave counting as 10. Points
            // (1000 Hz, 60) and (2000 Hz, 60) give Log(0.5, 2) × 10 = −10 and a distance of 10. A
            // non-positive x falls back to the plain difference.
            var octaves = x1 > 0 && x2 > 0 ? Math.Log(x1 / x2, 2) * 10 : x1 - x2;
            var dy = y1 - y2;
            return Math.Sqrt(octaves * octaves + dy * dy);
        }

        protected virtual void LeftMouseDown(Point point) { }

        protected virtual void RightMouseDown(Point point) { }

        /// <summary>
        /// Releasing the button ends the highlight. The cursor is then recomputed at once and goes
        /// back to following the mouse.
        /// </summary>
        protected virtual void LeftMouseUp(Point point)
        {
            if (m_highlightedCurve == null)
                return;
            m_highlightedCurve.IsHighlighted = false;
            m_highlightedCurve = null;
            UpdateCursorPosition();
        }

        /// <summary>
        /// The shown curve with the point nearest to the given one, or null.
        /// </summary>
        protected IRemCurveViewModel FindClosestCurve(Point point, IEnumerable<IRemCurveViewModel> curves)
        {
            IRemCurveViewModel closest = null;
            var min = double.MaxValue;
            // A null collection gives null.
            if (curves == null)
                return null;
            foreach (var curve in curves.Where(c => c != null && c.IsShown))
            {
                var distance = FindClosestPoint(curve, point, out _);
                // Because the test is strict, the first curve wins a tie. A curve without data
                // reports double.MaxValue and so is never picked.
                if (distance < min)
                {
                    min = distance;
                    closest = curve;
                }
            }
            return closest;
        }

        private double FindClosestPoint(IRemCurveViewModel curve, Point point, out Point? closest)
        {
            closest = null;
            var min = double.MaxValue;
            var x = curve.Frequencies;
            var y = curve.Levels;
            if (x == null || y == null)
                return min;
            // When the two arrays differ in length, only the shorter length is searched.
            for (var i = 0; i < x.Length && i < y.Length; i++)
            {
                var distance = m_distanceCalculator(point.X, point.Y, x[i], y[i]);
                if (distance < min)
                {
                    min = distance;
                    closest = new Point(x[i], y[i]);
                }
            }
            return min;
        }

        public Point MousePosition
        {
            get => m_mousePosition;
            set
            {
                if (SetProperty(value, ref m_mousePosition))
                    UpdateCursorPosition();
            }
        }

        public Point CursorPosition => m_cursorPosition;

        /// <summary>
        /// Follows the mouse, or snaps to the nearest point of the highlighted curve.
        /// </summary>
        protected void UpdateCursorPosition()
        {
            var position = m_mousePosition;
            if (m_highlightedCurve != null)
            {
                // If the curve has no points, closest stays null and the cursor keeps the raw
                // mouse position.
                FindClosestPoint(m_highlightedCurve, m_mousePosition, out var closest);
                if (closest.HasValue)
                    position = closest.Value;
            }
            // No notification is raised when the cursor does not move.
            if (position == m_cursorPosition)
                return;
            m_cursorPosition = position;
            OnPropertyChanged(nameof(CursorPosition));
        }

        #endregion

        public virtual void Dispose()
        {
            // Detaches the handler added in the constructor, using the same cast.
            if (m_earsideController != null)
                ((INotifyPropertyChanged)m_earsideController).PropertyChanged -= OnEarsideControllerPropertyChanged;
        }
    }
}
