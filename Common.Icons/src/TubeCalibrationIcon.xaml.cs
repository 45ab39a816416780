/*
 * Code-behind for the tube calibration icon user control; its constructor only loads the content
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for TubeCalibrationIcon.xaml
    /// </summary>
    public partial class TubeCalibrationIcon : UserControl
    {
        public TubeCalibrationIcon()
        {
            InitializeComponent();
        }
    }
}
