/*
 * Builds the XAML-defined grid; without arguments it inherits DataContext, otherwise the passed
 * context is set before the XAML loads its bindings.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for ListCheckboxSettingView.xaml
  /// </summary>
  public partial class ListCheckboxSettingView : Grid
  {
    public ListCheckboxSettingView()
    {
      InitializeComponent();
    }


    public ListCheckboxSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
