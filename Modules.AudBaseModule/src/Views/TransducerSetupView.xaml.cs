/*
 * WPF control whose context-taking constructor assigns the data context before loading its XAML.
 */
using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	public partial class TransducerSetupView : UserControl
	{
		public TransducerSetupView() => InitializeComponent();

		public TransducerSetupView(object context)
		{
			// Set before InitializeComponent, so elements created from XAML already inherit this
			// context.
			DataContext = context;
			InitializeComponent();
		}
	}
}
