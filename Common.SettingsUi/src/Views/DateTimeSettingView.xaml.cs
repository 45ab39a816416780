/*
 * Code-behind for the date-time setting view; the context constructor assigns DataContext before
 * loading the markup so bindings resolve against it.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for DateTimeSettingView.xaml
  /// </summary>
  public partial class DateTimeSettingView : Grid
  {
    public DateTimeSettingView()
    {
      InitializeComponent();
    }
    public DateTimeSettingView( object context)
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
