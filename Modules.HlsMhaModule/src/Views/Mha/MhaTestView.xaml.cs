/*
 * Code-behind for the MHA test view; the second constructor assigns the data context before the
 * XAML is loaded.
 */
using System.Windows.Controls;

namespace Modules.HlsMhaModule.Views.Mha
{
	/// <summary>
	/// Interaction logic for MhaTestView.xaml
	/// </summary>
	public partial class MhaTestView : UserControl
	{
		public MhaTestView()
		{
			InitializeComponent();
		}

		public MhaTestView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
