using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	/// <summary>
	/// View of the speech material selector dialog; its view model sets the DataContext.
	/// </summary>
	public partial class SpeechMaterialSelectorView : UserControl
	{
		public SpeechMaterialSelectorView()
		{
			InitializeComponent();
		}
	}
}
