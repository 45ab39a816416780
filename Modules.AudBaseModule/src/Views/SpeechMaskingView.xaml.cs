/*
 * Speech masking panel with a bindable ShowPatientResponse flag; right-clicking the masking button
 * opens the masking popup, and the popup's close button shuts it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	public partial class SpeechMaskingView : UserControl
	{
		/// <summary>
		/// Registered without metadata, so ShowPatientResponse stays false until bound or set.
		/// </summary>
		private static readonly DependencyProperty ShowPatientResponseProperty = DependencyProperty.Register(
			nameof(ShowPatientResponse),
			typeof(bool),
			typeof(SpeechMaskingView));
		
		public bool ShowPatientResponse
		{
			get => (bool)GetValue(ShowPatientResponseProperty);
			set => SetValue(ShowPatientResponseProperty, value);
		}

		public SpeechMaskingView()
		{
			InitializeComponent();
		}

		private void MaskingButton_RightClick(object sender, RoutedEventArgs e)
		{
			// Setting IsOpen again while the popup is already open changes nothing.
			MaskingPopup.IsOpen = true;
		}

		private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
		{
			MaskingPopup.IsOpen = false;
		}
	}
}
