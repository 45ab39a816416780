using System.Windows.Controls;

namespace Modules.AudModule.Views.QuickSin.SidePanels
{
    /// <summary>
    /// Side panel of the QuickSIN test: list choice and playback.
    /// </summary>
    public partial class ControlsView : UserControl
    {
        public ControlsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public ControlsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
