using System.Windows.Controls;

namespace Modules.AudModule.Views.WordRecognition.SidePanels
{
    /// <summary>
    /// Side panel of the word recognition test: scoring and masking.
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
