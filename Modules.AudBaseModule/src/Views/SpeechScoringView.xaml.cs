/*
 * Speech scoring panel; a right-click opens the score weighting popup, and the popup's close
 * button hides it again.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	public partial class SpeechScoringView : UserControl
	{
		public SpeechScoringView()
		{
			InitializeComponent();
		}

		private void MouseRightClick(object sender, RoutedEventArgs e)
		{
			ScoreWeightingPopup.IsOpen = true;
		}

		private void PopupCloseButtonClick(object sender, RoutedEventArgs e)
		{
			ScoreWeightingPopup.IsOpen = false;
		}
	}
}
