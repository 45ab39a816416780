/*
 * Code-behind for a calibration control with one optional-context constructor; the given value,
 * null by default, becomes DataContext before InitializeComponent builds the XAML.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for ReferenceResponseCalibrationView.xaml
    /// </summary>
    public partial class ReferenceResponseCalibrationView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public ReferenceResponseCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
