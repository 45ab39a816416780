/*
 * Code-behind for the HLS test view; the second constructor assigns the data context before the
 * XAML is loaded.
 */
using System.Windows.Controls;

namespace Modules.HlsMhaModule.Views.Hls
{
	/// <summary>
	/// Interaction logic for HlsTestView.xaml
	/// </summary>
	public partial class HlsTestView : UserControl
	{
		public HlsTestView()
		{
			InitializeComponent();
		}

		public HlsTestView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
