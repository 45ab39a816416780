/*
 * Sets the given calibration view model as DataContext before InitializeComponent creates the XAML
 * bindings.
 */
using System.Windows.Controls;

using Cores.AudCalibration.ViewModels;

namespace Cores.AudCalibration.Views
{
    public partial class CalibrationView : UserControl
    {
        public CalibrationView(CalibrationViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
