/*
 * Settings control for environment sensors; the one-argument constructor sets the data context
 * before InitializeComponent so bindings resolve against the given object, and the close handler
 * hides the popup.
 */
using Hardware.EnvSensors;
using System.Windows;
using System.Windows.Controls;

namespace Hardware.EnvSensors.Views
{
    /// <summary>
    /// EnvSensorSettingsView.xaml 的交互逻辑
    /// </summary>
    public partial class EnvSensorSettingsView : UserControl
    {
        public EnvSensorSettingsView()
        {
            InitializeComponent();
        }

        public EnvSensorSettingsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        private void Popup_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            EnvSensorSetupPopup.IsOpen = false;
        }
    }
}
