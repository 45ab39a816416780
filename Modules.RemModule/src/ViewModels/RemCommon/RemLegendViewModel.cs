/*
 * Wraps a REM curve as a legend entry: the base class receives a legend item built from the curve
 * plus an optional command bundle.
 */
using System.Windows.Input;

using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Rem;

using Modules.BaseModule.ViewModels.Common;

namespace Modules.RemModule.ViewModels.RemCommon
{
	/// <summary>
	/// Represents a REM curve entry in the legend panel, with optional delete and copy-to-opposite commands.
	/// </summary>
	public class RemLegendViewModel : BaseLegendViewModel
	{
		#region fields

		/// <summary>
		/// The same curve the legend item wraps, exposed through RemCurveViewModel.
		/// </summary>
		protected readonly IRemCurveViewModel m_remCurveViewModel;
		
		#endregion

		#region properties

		public IRemCurveViewModel RemCurveViewModel => m_remCurveViewModel;

		#endregion

		#region lifecycle
		/// <summary>
		/// When both commands are null, the base gets null instead of a command bundle; otherwise
		/// the two remaining LegendCommands slots are passed as null.
		/// </summary>
		public RemLegendViewModel(IRemCurveViewModel remCurveViewModel, ICommand deleteCurveCommand,
			ICommand copyToOppositeCommand = null) : base(new RemLegendItemViewModel(remCurveViewModel),
			deleteCurveCommand != null || copyToOppositeCommand != null
				? new LegendCommands(deleteCurveCommand, copyToOppositeCommand, null, null)
				: null)
		{
			m_remCurveViewModel = remCurveViewModel;
		}
		#endregion
	}
}
