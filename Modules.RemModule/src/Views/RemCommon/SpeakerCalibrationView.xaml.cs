/*
 * A user control whose data context comes from the caller and is in place before its XAML is
 * loaded.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for SpeakerCalibrationView.xaml
    /// </summary>
    public partial class SpeakerCalibrationView : UserControl
    {
        public SpeakerCalibrationView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
