using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// Entry of the reference and coupler microphone calibration values.
    /// </summary>
    public partial class HitMicCalibrationEntryView : UserControl
    {
        public HitMicCalibrationEntryView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
