using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	/// <summary>
	/// View of the calibration message dialog.
	/// </summary>
	public partial class CalibrationMessageDialogView : UserControl
	{
		public CalibrationMessageDialogView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
