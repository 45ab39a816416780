/*
 * Code-behind for the video capture panel; the second constructor sets the data context before
 * InitializeComponent, so bindings resolve against it as soon as the XAML loads.
 */
using System.Windows.Controls;

namespace Modules.VoModule.Views
{
    /// <summary>
    /// Interaction logic for VideoCaptureControl.xaml
    /// </summary>
    public partial class VideoCaptureControl : UserControl
    {
        public VideoCaptureControl()
        {
            InitializeComponent();
        }

        public VideoCaptureControl(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
