/*
 * Base view model for one plotted curve. It keeps display state (shown, highlighted, faded, line
 * thickness, colour) and a set of permission flags. Comment, description and colour are forwarded
 * to the curve's data object whenever that object implements the matching optional interface, and
 * derived classes supply that object through CurveData. Visibility rules tie the properties
 * together: hiding is blocked while CanHide is false, and hiding a curve also clears its
 * highlight.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Windows.Media;

namespace Common.ElvaNia.Module.ViewModels.Common {
    public abstract class BaseCurveViewModel : PropertyChangeHelper, ICurveViewModel {
        protected BaseCurveViewModel() { }

        /// <summary>
        /// A curve starts out shown, not highlighted and not faded.
        /// </summary>
        protected bool m_isShown = true;
        protected bool m_isHighlighted;
        protected bool m_isFaded;

        /// <summary>
        /// All permission flags default to true. Within this class only m_canHide is consulted, by
        /// the IsShown setter; the other flags are only stored and raised as change notifications.
        /// </summary>
        protected bool m_canHide = true;
        protected bool m_canEdit = true;
        protected bool m_canDelete = true;
        protected bool m_canCopyToOpposite = true;
        protected bool m_canEditComment = true;
        protected bool m_canShowComment = true;

        public abstract ICurveData CurveData { get; }

        /// <summary>
        /// When CurveData lacks ICurveDataComment, the getter yields null and any assignment is
        /// dropped without raising a notification.
        /// </summary>
        public virtual string Comment {
            get => (CurveData as ICurveDataComment)?.Comment;
            set {
                if (CurveData is not ICurveDataComment comment) return;
                if (comment.Comment == value) return;
                comment.Comment = value;
                OnPropertyChanged();
            }
        }

        public virtual string Description => (CurveData as ICurveDataDescription)?.Description;

        public virtual bool IsShown {
            get => m_isShown;
            set {
                if (m_isShown == value) return;
                // Showing is always allowed; only a change to hidden is refused while CanHide is
                // false.
                if (!value && !m_canHide) return; // cannot hide
                m_isShown = value;
                OnPropertyChanged();
                if (!m_isShown) IsHighlighted = false; // You cannot be highlighted if you are not shown
            }
        }

        public virtual bool IsHighlighted {
            get => m_isHighlighted;
            set {
                // Turning the highlight off always goes through, but turning it on is ignored
                // while the curve is hidden.
                if (m_isShown || !value) SetProperty(value, ref m_isHighlighted);
            }
        }
        public virtual bool IsFaded {
            get => m_isFaded;
            set => SetProperty(value, ref m_isFaded);
        }

        public bool CanHide {
            get => m_canHide;
            set => SetProperty(value, ref m_canHide);
        }
        public bool CanCopyToOpposite {
            get => m_canCopyToOpposite;
            set => SetProperty(value, ref m_canCopyToOpposite);
        }
        public bool CanEditComment {
            get => m_canEditComment;
            set => SetProperty(value, ref m_canEditComment);
        }
        public bool CanShowComment {
            get => m_canShowComment;
            set => SetProperty(value, ref m_canShowComment);
        }
        public bool CanEdit {
            get => m_canEdit;
            set => SetProperty(value, ref m_canEdit);
        }
        public bool CanDelete {
            get => m_canDelete;
            set => SetProperty(value, ref m_canDelete);
        }

        protected Color? m_color;
        protected Color? m_overrideColor;

        public virtual bool HaveColor => Color.HasValue;

        public virtual Color? Color {
            // Precedence is the override, then the locally set colour, then the colour stored in
            // the curve data. For example, with OverrideColor red and Color set to blue, the
            // getter still returns red until OverrideColor is set back to null.
            get => m_overrideColor ?? m_color ?? (CurveData as ICurveDataColor)?.Color;
            set {
                // The comparison is against the local colour only, so assigning the value that
                // currently comes from the curve data still stores it locally and writes it back.
                if (m_color == value) return;
                m_color = value;
                if (CurveData is ICurveDataColor colorData) colorData.Color = m_color;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HaveColor));
            }
        }
        public virtual Color? OverrideColor {
            get => m_overrideColor;
            set {
                // Color is re-announced only when the override actually changed, because the
                // effective colour depends on it.
                if (SetProperty(value, ref m_overrideColor)) OnPropertyChanged(nameof(Color));
            }
        }

        protected double m_lineThickness = 2.0;

        public virtual double LineThickness {
            get => m_lineThickness;
            set => SetProperty(value, ref m_lineThickness);
        }

        public virtual void Dispose() { }
    }
}
