/*
 * Code-behind for the slider setting view; besides the usual constructors it handles a button
 * click that sets the bound SliderSettingViewModel's Value to 1000.
 */
using System.Windows;
using System.Windows.Controls;
using Common.SettingsUi.ViewModels;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for SliderSettingView.xaml
  /// </summary>
  public partial class SliderSettingView : Grid
  {
    public SliderSettingView()
    {
      InitializeComponent();
    }

    public SliderSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
      // The cast is unchecked, so the DataContext must be a SliderSettingViewModel when the button
      // is clicked, or this line throws.
      var vm = (SliderSettingViewModel)this.DataContext;
      vm.Value = 1000;
    }
  }
}
