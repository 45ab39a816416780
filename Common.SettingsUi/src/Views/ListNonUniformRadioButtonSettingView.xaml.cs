/*
 * Builds the XAML-defined grid, either inheriting its DataContext from the parent or taking the
 * passed context, assigned before InitializeComponent so the XAML's bindings resolve immediately.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for ListNonUniformRadioButtonSettingView.xaml
  /// </summary>
  public partial class ListNonUniformRadioButtonSettingView : Grid
  {
    public ListNonUniformRadioButtonSettingView()
    {
      InitializeComponent();
    }


    public ListNonUniformRadioButtonSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
