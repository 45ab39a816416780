/*
 * Small legend element for a single REM curve, fixed to the left ear and 130 units high. The
 * constructor casts the given curve to ReXrCurveViewModel, so any other non-null curve type throws
 * InvalidCastException.
 */
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Print.ViewModels.Standard;

namespace Common.Print.ViewModels.Rem
{
  public class RemPrintGraphLegendViewModel : PrintElementEarsideViewModel
  {
    private readonly ReXrCurveViewModel m_remCurveViewModel;

    public RemPrintGraphLegendViewModel(IRemCurveViewModel remCurveViewModel)
    {
      this.Earside = Earside.Left;
      this.m_remCurveViewModel = (ReXrCurveViewModel) remCurveViewModel;
    }

    public override double? DefaultWidth => DefaultHalfPageWidth;

    public override double? DefaultHeight => 130.0;

    public ReXrCurveViewModel RemCurveViewModel => this.m_remCurveViewModel;
  }
}
