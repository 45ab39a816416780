using System.Windows.Controls;

namespace Modules.AudModule.ACT.Views.SidePanels
{
    /// <summary>
    /// Side panel of the ACT test: test, contrast level, demo sounds and guidance.
    /// </summary>
    public partial class Controls : UserControl
    {
        public Controls()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public Controls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
