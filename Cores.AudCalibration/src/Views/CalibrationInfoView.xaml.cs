/*
 * Sets the given calibration info view model as DataContext before InitializeComponent creates the
 * XAML bindings.
 */
using System.Windows.Controls;

using Cores.AudCalibration.ViewModels;

namespace Cores.AudCalibration.Views
{
    public partial class CalibrationInfoView : UserControl
    {
        public CalibrationInfoView(CalibrationInfoViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
