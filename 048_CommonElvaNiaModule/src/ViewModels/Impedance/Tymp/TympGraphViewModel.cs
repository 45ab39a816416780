using Common.Config.TestSettings.Impedance;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Impedance.Tymp
{
    /// <summary>
    /// Tympanogram graph of one ear (Both shows every curve): the curves and overlays of the data
    /// view model that belong to that ear, drawn with the display settings of the tympanometry.
    /// </summary>
    public class TympGraphViewModel : BaseGraphViewModel
    {
        private readonly Earside m_earside;

        public TympGraphViewModel(Earside earside, ITympDataViewModel tympDataViewModel, TympSettings tympSettings, bool asIcon = false)
        {
            m_earside = earside;
            m_asIcon = asIcon;
            TympSettings = tympSettings;
            TympCurveViewModels = new FilteredObservableCollection<TympCurveViewModel>(tympDataViewModel.TympCurveViewModels, IsOfEar);
            OverlayCurveViewModels = new FilteredObservableCollection<TympCurveViewModel>(tympDataViewModel.OverlayCurveViewModels, IsOfEar);
        }

        private bool IsOfEar(TympCurveViewModel curve) => m_earside == Earside.Both || curve.Earside == m_earside;

        public Earside Earside => m_earside;

        public TympSettings TympSettings { get; }

        public IObservableCollection<TympCurveViewModel> TympCurveViewModels { get; }

        public IObservableCollection<TympCurveViewModel> OverlayCurveViewModels { get; }
    }
}
