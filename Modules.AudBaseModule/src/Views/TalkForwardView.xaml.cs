using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	/// <summary>
	/// View of the talk forward dialog.
	/// </summary>
	public partial class TalkForwardView : UserControl
	{
		public TalkForwardView(object context)
		{
			DataContext = context;
			InitializeComponent();
		}
	}
}
