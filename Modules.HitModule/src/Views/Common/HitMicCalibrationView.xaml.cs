using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Calibration of the test box microphones with a sound calibrator.
    /// </summary>
    public partial class HitMicCalibrationView : UserControl
    {
        public HitMicCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
