using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	/// <summary>
	/// The transducer choice of a signal or masking OutputsViewModel.
	/// </summary>
	public partial class OutputsView : UserControl
	{
		public OutputsView()
		{
			InitializeComponent();
		}
	}
}
