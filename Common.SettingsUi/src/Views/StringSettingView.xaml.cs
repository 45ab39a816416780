/*
 * Code-behind for a Grid-based view of a string setting; it can take its view model as data
 * context on construction.
 */
using System.Windows.Controls;

namespace Common.SettingsUi.Views
{
    /// <summary>
    /// Interaction logic for StringSettingView.xaml
    /// </summary>
    public partial class StringSettingView : Grid
    {
        public StringSettingView()
        {
            this.InitializeComponent();
        }

        public StringSettingView(object context)
        {
            // Set before InitializeComponent, so bindings created while the XAML loads already see
            // the context.
            this.DataContext = context;
            this.InitializeComponent();
        }
    }
}
