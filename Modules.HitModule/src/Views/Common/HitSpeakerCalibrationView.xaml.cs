using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Calibration of the test box speaker.
    /// </summary>
    public partial class HitSpeakerCalibrationView : UserControl
    {
        public HitSpeakerCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
