/*
 * Sets the given equalizer calibration view model as DataContext before InitializeComponent
 * creates the XAML bindings.
 */
using System.Windows.Controls;

using Cores.AudCalibration.ViewModels;

namespace Cores.AudCalibration.Views
{
    public partial class CalibrateEqualizerView : UserControl
    {
        public CalibrateEqualizerView(CalibrateEqualizerViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
