/*
 * A user control that receives its data context from the caller, assigning it before the XAML
 * content is built.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for RemMicCalibrationView.xaml
    /// </summary>
    public partial class RemMicCalibrationView : UserControl
    {
        public RemMicCalibrationView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
