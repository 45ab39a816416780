/*
 * Legend entry view model that mirrors one curve. It subscribes to the curve's PropertyChanged and
 * re-raises its own LineColor, Description and Comment notifications, caching the curve colour as
 * the line colour. Locally set line colour and description take precedence over the curve's
 * values. Derived classes hook in through CurveViewModelUpdated and UpdateDescription, and Dispose
 * detaches the handler from the curve.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.ViewModels.Common {
    public class LegendItemViewModel : PropertyChangeHelper, IDisposable {
        protected ICurveViewModel m_curveViewModel;
        protected Color? m_lineColor;
        protected DoubleCollection m_lineDashArray;
        
        protected string m_description;
        protected string m_toolTip;

        public LegendItemViewModel() {}

        /// <summary>
        /// The parameterless constructor leaves the item unattached, and because the setter is
        /// private the curve can only be given here.
        /// </summary>
        public LegendItemViewModel(ICurveViewModel curveViewModel) => CurveViewModel = curveViewModel;

        public ICurveViewModel CurveViewModel {
            get => m_curveViewModel;
            private set {
                if (value == m_curveViewModel) return;
                // The old curve is detached before the new one is attached, so a replaced curve no
                // longer drives this item.
                if (m_curveViewModel != null) m_curveViewModel.PropertyChanged -= OnCurveViewModelPropertyChanged;
                var old = m_curveViewModel;
                m_curveViewModel = value;
                // Snapshots the curve's colour at attach time. Later colour changes on the curve
                // refresh this snapshot, so LineColor follows the curve.
                if (m_curveViewModel?.Color != null) m_lineColor = m_curveViewModel.Color;
                if (m_curveViewModel != null) m_curveViewModel.PropertyChanged += OnCurveViewModelPropertyChanged;
                // The derived hook runs after subscription, and UpdateDescription runs last so
                // that it sees the new curve.
                CurveViewModelUpdated(old, m_curveViewModel);
                UpdateDescription();
            }
        }

        protected virtual void CurveViewModelUpdated(ICurveViewModel oldCurveViewModel, ICurveViewModel newCurveViewModel) { }
        protected virtual void UpdateDescription() { }

        private void OnCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
            // UpdateDescription runs for every property change on the curve, not only for the
            // three names handled below.
            UpdateDescription();
            switch (args.PropertyName) {
                case nameof(ICurveViewModel.Color):
                    // A curve colour that becomes null leaves the previously cached colour in
                    // place.
                    if (m_curveViewModel?.Color != null) m_lineColor = m_curveViewModel.Color;
                    OnPropertyChanged(nameof(LineColor));
                    break;
                case nameof(ICurveViewModel.Description): OnPropertyChanged(nameof(Description));
                    break;
                case nameof(ICurveViewModel.Comment): OnPropertyChanged(nameof(Comment));
                    break;
            }
        }

        public bool HaveLineColor => m_lineColor.HasValue || (m_curveViewModel?.Color).HasValue;

        public virtual Color LineColor {
            // Falls back to the curve's live colour and finally to the default Color, with all
            // channels zero, when neither is set.
            get => m_lineColor ?? m_curveViewModel?.Color ?? default;
            set => SetProperty(value, ref m_lineColor);
        }

        public virtual DoubleCollection LineDashArray {
            get => m_lineDashArray;
            set => SetProperty(value, ref m_lineDashArray);
        }

        public virtual string ToolTip {
            get => m_toolTip;
            set => SetProperty(value, ref m_toolTip);
        }

        public virtual string Description {
            // A locally set description overrides the curve's, and assigning null returns to the
            // curve's text.
            get => m_description ?? m_curveViewModel?.Description;
            set => SetProperty(value, ref m_description);
        }

        public virtual string Comment {
            // Yields null when there is no curve or the curve disallows showing comments; the
            // setter below writes through regardless of that flag.
            get => m_curveViewModel?.CanShowComment == true ? m_curveViewModel?.Comment : null;
            set {
                if (m_curveViewModel?.Comment == value) return;
                // With no curve attached nothing is stored, but a non-null value still raises the
                // notification.
                if (m_curveViewModel != null) m_curveViewModel.Comment = value;
                OnPropertyChanged();
            }
        }

        public virtual void Dispose() {
            if (m_curveViewModel != null) m_curveViewModel.PropertyChanged -= OnCurveViewModelPropertyChanged;
        }
    }
}
