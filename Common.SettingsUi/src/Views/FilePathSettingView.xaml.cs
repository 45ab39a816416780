/*
 * Builds the XAML-defined grid; the parameterless form inherits DataContext, the other sets the
 * given context first so the XAML bindings resolve.
 */
using System.Windows.Controls;


namespace Common.SettingsUi.Views
{
  /// <summary>
  /// Interaction logic for FilePathSettingView.xaml
  /// </summary>
  public partial class FilePathSettingView : Grid
  {
    public FilePathSettingView()
    {
      InitializeComponent();
    }


    public FilePathSettingView( object context )
    {
      this.DataContext = context;
      InitializeComponent();
    }
  }
}
