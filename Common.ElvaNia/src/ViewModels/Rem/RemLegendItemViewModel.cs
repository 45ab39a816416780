/*
 * Keeps an REM curve's legend text in step with its measurement conditions. When the base class
 * swaps the curve, the handler is moved from the old curve's conditions to the new curve's. Each
 * change to a conditions property then rebuilds the description from the curve.
 */
using System.ComponentModel;
using Common.ElvaNia.Module.ViewModels.Common;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class RemLegendItemViewModel : LegendItemViewModel
    {
        public RemLegendItemViewModel(IRemCurveViewModel remCurveViewModel)
            : base(remCurveViewModel)
        {
        }

        private IRemCurveViewModel RemCurveViewModel => CurveViewModel as IRemCurveViewModel;

        #region Overrides of LegendItemViewModel

        protected override void CurveViewModelUpdated(ICurveViewModel oldCurveViewModel, ICurveViewModel newCurveViewModel)
        {
            // These checks use the RemCurveViewModel class, so other IRemCurveViewModel types get
            // no condition updates. Unsubscribing from the old curve stops it from updating a
            // legend item that no longer shows it.
            if (oldCurveViewModel is RemCurveViewModel oldrcvm)
            {
                if (oldrcvm.BaseRemCurveData?.Conditions != null)
                {
                    oldrcvm.BaseRemCurveData.Conditions.PropertyChanged -= OnConditionsPropertyChanged;
                }
            }

            if (newCurveViewModel is RemCurveViewModel newrcvm)
            {
                if (newrcvm.BaseRemCurveData?.Conditions != null)
                {
                    newrcvm.BaseRemCurveData.Conditions.PropertyChanged += OnConditionsPropertyChanged;
                }
            }
        }

        protected override void UpdateDescription()
        {
            // Null when the curve is not an IRemCurveViewModel.
            Description = RemCurveViewModel?.ToDescription(false);
        }

        #endregion

        private void OnConditionsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            UpdateDescription();
        }
    }
}
