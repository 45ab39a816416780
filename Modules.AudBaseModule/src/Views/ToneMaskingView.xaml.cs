/*
 * Tone masking panel; right-clicking the masking button opens the masking popup, and its close
 * button hides it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	public partial class ToneMaskingView : UserControl
	{
		public ToneMaskingView()
		{
			InitializeComponent();
		}

		private void MaskingButton_RightClick(object sender, RoutedEventArgs e)
		{
			MaskingPopup.IsOpen = true;
		}

		private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
		{
			MaskingPopup.IsOpen = false;
		}
	}
}
