/*
 * Builds the XAML-defined grid, inheriting DataContext or taking the given context before
 * InitializeComponent so its bindings resolve on load.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for GroupResetView.xaml
  /// </summary>
  public partial class GroupResetView : Grid
  {
    public GroupResetView()
    {
      InitializeComponent();
    }


    public GroupResetView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
