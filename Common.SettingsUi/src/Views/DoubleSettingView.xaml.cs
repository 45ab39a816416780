/*
 * Code-behind for the double setting view; given a context, it sets DataContext first and then
 * calls InitializeComponent to load the markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for DoubleSettingView .xaml
  /// </summary>
  public partial class DoubleSettingView : Grid
  {
    public DoubleSettingView()
    {
      InitializeComponent();
    }


    public DoubleSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
