/*
 * Graph view for the paired-level chart; one constructor sets DataContext before the XAML loads.
 */
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Aud.Ablb
{
	public partial class AblbGraphView : UserControl
	{
		public AblbGraphView()
		{
			InitializeComponent();
		}

		public AblbGraphView(object viewModel)
		{
			DataContext = viewModel;

			InitializeComponent();
		}
	}
}
