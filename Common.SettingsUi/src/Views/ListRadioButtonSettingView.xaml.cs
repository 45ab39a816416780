/*
 * Builds the XAML-defined grid; without a context it inherits DataContext, otherwise the given
 * context is set first so the XAML's bindings resolve.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for ListRadioButtonSettingView.xaml
  /// </summary>
  public partial class ListRadioButtonSettingView : Grid
  {
    public ListRadioButtonSettingView()
    {
      InitializeComponent();
    }


    public ListRadioButtonSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
