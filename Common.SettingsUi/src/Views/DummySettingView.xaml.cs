/*
 * Builds the XAML-defined grid, either inheriting its DataContext or taking the given context
 * before InitializeComponent so bindings resolve at load.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for DummySettingView.xaml
  /// </summary>
  public partial class DummySettingView : Grid
  {
    public DummySettingView()
    {
      InitializeComponent();
    }


    public DummySettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
