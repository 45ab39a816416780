/*
 * Speech graph view whose constructor can take a view model to use as its data context.
 */
namespace Common.ElvaNia.Module.Views.Aud.Speech
{
	/// <summary>
	/// Interaction logic for SpeechGraphView.xaml
	/// </summary>
	public partial class SpeechGraphView
	{
		public SpeechGraphView( object viewModel )
		{
			DataContext = viewModel;
			InitializeComponent();
		}

		public SpeechGraphView()
		{
			InitializeComponent();
		}
	}
}
