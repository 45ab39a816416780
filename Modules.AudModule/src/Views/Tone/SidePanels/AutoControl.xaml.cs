using System.Windows.Controls;

namespace Modules.AudModule.Views.Tone.SidePanels
{
    /// <summary>
    /// Side panel that starts and stops the automatic tone audiometry.
    /// </summary>
    public partial class AutoControl : UserControl
    {
        public AutoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public AutoControl(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
