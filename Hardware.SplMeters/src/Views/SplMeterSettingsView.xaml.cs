/*
 * Code-behind for the SPL meter settings view; the second constructor sets the data context before
 * loading the markup, and the close button handler shuts its popup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Hardware.SplMeters.Views
{
  /// <summary>
  /// Interaction logic for SplMeterSettingsView.xaml
  /// </summary>
  public partial class SplMeterSettingsView : UserControl
  {
    public SplMeterSettingsView()
    {
      InitializeComponent();
    }

    public SplMeterSettingsView(object context)
    {
      this.DataContext = context;
      InitializeComponent();
    }

    private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
    {
      SPLMeterSetupPopup.IsOpen = false;
    }
  }
}
