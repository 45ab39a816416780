/*
 * Builds the XAML-defined grid; the parameterless constructor inherits DataContext, while the
 * other assigns the given context before InitializeComponent so bindings resolve at load.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for ListNonUniformCheckboxSettingView.xaml
  /// </summary>
  public partial class ListNonUniformCheckboxSettingView : Grid
  {
    public ListNonUniformCheckboxSettingView()
    {
      InitializeComponent();
    }


    public ListNonUniformCheckboxSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
