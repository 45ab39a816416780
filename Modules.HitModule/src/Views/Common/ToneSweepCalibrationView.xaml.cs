using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// The tone sweep calibration up to the maximum frequency, with or without the stored calibration shown.
    /// </summary>
    public partial class ToneSweepCalibrationView : UserControl
    {
        public ToneSweepCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
