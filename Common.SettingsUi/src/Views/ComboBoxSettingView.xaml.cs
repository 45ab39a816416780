/*
 * Builds the XAML-defined grid; without a context it inherits one from its parent, otherwise the
 * given context is DataContext before the XAML loads.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for ComboBoxSettingView.xaml
  /// </summary>
  public partial class ComboBoxSettingView : Grid
  {
    public ComboBoxSettingView()
    {
      InitializeComponent();
    }


    public ComboBoxSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
