/*
 * Code-behind for the boolean setting view; the context constructor sets DataContext before
 * InitializeComponent so bindings start from that object.
 */
using System.Windows;
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for BoolSettingView .xaml
  /// </summary>
  public partial class BoolSettingView : Grid
  {
    public BoolSettingView()
    {
      InitializeComponent();
    }


    public BoolSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
