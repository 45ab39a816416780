using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	/// <summary>
	/// View of the monitors dialog.
	/// </summary>
	public partial class MonitorsView : UserControl
	{
		public MonitorsView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
