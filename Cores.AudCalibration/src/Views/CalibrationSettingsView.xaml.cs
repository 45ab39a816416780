/*
 * Takes a CalibrationSetupViewModel and sets it as DataContext before InitializeComponent creates
 * the XAML bindings.
 */
using System.Windows.Controls;

using Cores.AudCalibration.ViewModels;

namespace Cores.AudCalibration.Views
{
    public partial class CalibrationSettingsView : UserControl
    {
        public CalibrationSettingsView(CalibrationSetupViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
