/*
 * Code-behind for the integer-list setting view; the context constructor binds the view to that
 * object before InitializeComponent builds it.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for IntListSettingView.xaml
  /// </summary>
  public partial class IntListSettingView : Grid
  {
    public IntListSettingView()
    {
      InitializeComponent();
    }


    public IntListSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
