/*
 * A user control whose second constructor sets DataContext before loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Vng
{
	public partial class VngGraphView : UserControl
	{
		public VngGraphView() {
			InitializeComponent();
		}
		public VngGraphView(object viewModel) {
			DataContext = viewModel;
			InitializeComponent();
		}
	}
}
