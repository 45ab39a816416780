using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// The coupler response calibration: the calibrator state and, once viewed, the measured coupler response.
    /// </summary>
    public partial class CouplerResponseCalibrationView : UserControl
    {
        public CouplerResponseCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
