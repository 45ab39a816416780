/*
 * Wraps one HIT curve as a legend entry for the base legend and keeps the curve reachable through
 * HitCurveViewModel.
 */
using System.Windows.Input;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Hit;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.HitModule.ViewModels.Common
{
	public class HitLegendViewModel : BaseLegendViewModel
	{
		protected readonly IHitCurveViewModel m_hitCurveViewModel;

		/// <summary>
		/// Without a delete command the base receives null commands; with one, it is wrapped in
		/// LegendCommands.
		/// </summary>
		public HitLegendViewModel(IHitCurveViewModel hitCurveViewModel, ICommand deleteCurveCommand = null)
			: base(new LegendItemViewModel(hitCurveViewModel), deleteCurveCommand == null ? null : new LegendCommands(deleteCurveCommand))
		{
			m_hitCurveViewModel = hitCurveViewModel;
		}

		public IHitCurveViewModel HitCurveViewModel => m_hitCurveViewModel;
	}
}
