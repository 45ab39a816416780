namespace Common.SettingsUi
{
  using System.Windows.Controls;

  /// <summary>
  /// Setup view: the tabs shown at the current access level beside the selected tab's page.
  /// </summary>
  public partial class BaseSetupView : UserControl
  {
    public BaseSetupView()
    {
      InitializeComponent();
    }


    /// <summary>
    /// Created by BaseSetupViewModel.View with the view model as its context.
    /// </summary>
    public BaseSetupView(object context)
    {
      DataContext = context;
      InitializeComponent();
    }
  }
}
