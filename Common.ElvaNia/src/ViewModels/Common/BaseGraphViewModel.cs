/*
 * Base view model for a 2D graph. It holds the axis ranges, axis labels and units, the aspect
 * ratio, and the mouse and cursor positions, and raises change notifications for them. Changing a
 * range or the ratio calls empty virtual grid hooks, which derived classes override to rebuild
 * their grids. A new mouse position first passes through UpdateCursorPosition, which derived
 * classes can override to place the cursor differently, and then reaches the MousePositionChanged
 * hook.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Seldavex.MvvmTools.Helpers.Implementations;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Common.ElvaNia.Module.ViewModels.Common {
    public class BaseGraphViewModel : PropertyChangeHelper {
        protected double m_minX;
        protected double m_maxX;
        protected double m_minY;
        protected double m_maxY;
        protected double? m_xToYRatio;

        protected string m_labelX;
        protected string m_labelY;
        protected string m_unitsX;
        protected string m_unitsY;

        protected Point m_mousePosition;
        protected Point m_cursorPosition;

        /// <summary>
        /// Each range setter calls its grid hook only when SetProperty reports a change, so
        /// reassigning the same bound does no grid work. X bounds touch only the X grid, and Y
        /// bounds only the Y grid.
        /// </summary>
        public virtual double MinX {
            get => m_minX;
            set {
                if (SetProperty(value, ref m_minX)) UpdateGridX();
            }
        }
        public virtual double MaxX {
            get => m_maxX;
            set {
                if (SetProperty(value, ref m_maxX)) UpdateGridX();
            }
        }
        public virtual double MinY {
            get => m_minY;
            set {
                if (SetProperty(value, ref m_minY)) UpdateGridY();
            }
        }
        public virtual double MaxY {
            get => m_maxY;
            set {
                if (SetProperty(value, ref m_maxY)) UpdateGridY();
            }
        }

        protected virtual void UpdateGrids() {
            UpdateGridX();
            UpdateGridY();
        }

        protected virtual void UpdateGridX() { }
        protected virtual void UpdateGridY() { }

        public virtual double? XtoYRatio {
            get => m_xToYRatio;
            set {
                // A ratio change affects both axes, so both grids are refreshed.
                if (SetProperty(value, ref m_xToYRatio)) UpdateGrids();
            }
        }

        protected bool m_asIcon;
        protected bool m_isPrinting;

        /// <summary>
        /// True while the graph is drawn as an icon or for printing.
        /// </summary>
        public bool IsStatic => IsIcon || IsPrinting;

        public bool IsPrinting {
            get => m_isPrinting;
            set => SetProperty(value, ref m_isPrinting);
        }
        public bool IsIcon {
            get => m_asIcon;
            set => SetProperty(value, ref m_asIcon);
        }

        public virtual string LabelX {
            // Without an explicit label, the axis shows its units, and setting the label back to
            // null restores that fallback.
            get => m_labelX ?? m_unitsX;
            set => SetProperty(value, ref m_labelX);
        }
        public virtual string LabelY {
            get => m_labelY ?? m_unitsY;
            set => SetProperty(value, ref m_labelY);
        }
        public virtual string UnitsX {
            get => m_unitsX;
            set => SetProperty(value, ref m_unitsX);
        }
        public virtual string UnitsY {
            get => m_unitsY;
            set => SetProperty(value, ref m_unitsY);
        }

        public virtual Point MousePosition {
            get => m_mousePosition;
            set {
                // The order matters. The cursor is recomputed before MousePosition's own
                // notification, so listeners already see the new cursor, and the derived hook runs
                // last.
                if (value == m_mousePosition) return;
                m_mousePosition = value;
                UpdateCursorPosition();
                OnPropertyChanged();
                MousePositionChanged(m_mousePosition);
            }
        }
        protected virtual void MousePositionChanged(Point point) { }

        /// <summary>
        /// The base behaviour copies the mouse position onto the cursor unchanged.
        /// </summary>
        protected virtual void UpdateCursorPosition() {
            void _SetCursorPosition(double x, double y) {
                // This writes the backing field directly instead of going through CursorPosition.
                // It therefore raises the three dependent notifications itself and skips them when
                // the cursor did not move.
                if (m_cursorPosition.X == x && m_cursorPosition.Y == y) return;
                m_cursorPosition.X = x;
                m_cursorPosition.Y = y;

                OnPropertyChanged(nameof(CursorPosition));
                OnPropertyChanged(nameof(ActualCursorPosition));
                OnPropertyChanged(nameof(CursorInfoText));
            }

            _SetCursorPosition(m_mousePosition.X, m_mousePosition.Y);
        }

        public virtual Point ActualCursorPosition => CursorPosition;

        public virtual Point CursorPosition {
            get => m_cursorPosition;
            set {
                // Setting the cursor directly also re-announces ActualCursorPosition, which is
                // virtual and in the base class equals CursorPosition.
                if (SetProperty(value, ref m_cursorPosition)) OnPropertyChanged(nameof(ActualCursorPosition));
            }
        }
        /// <summary>
        /// Both coordinates are rounded to whole numbers and followed by a thin space and the unit.
        /// For example, X 123.6 with UnitsX "Hz" and Y 4.2 with no Y units gives 124, thin space,
        /// Hz, a space, 4 and a trailing thin space.
        /// </summary>
        public virtual string CursorInfoText => $"{CursorPosition.X:F0}\u2009{UnitsX ?? string.Empty} {CursorPosition.Y:F0}\u2009{UnitsY ?? string.Empty}";
    }
}
