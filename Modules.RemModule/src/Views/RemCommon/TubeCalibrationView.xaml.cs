/*
 * Code-behind that assigns the optional context, null by default, to DataContext and then builds
 * the XAML content.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for TubeCalibrationView.xaml
    /// </summary>
    public partial class TubeCalibrationView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public TubeCalibrationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
