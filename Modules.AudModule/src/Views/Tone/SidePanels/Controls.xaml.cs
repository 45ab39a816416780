using System.Windows.Controls;

namespace Modules.AudModule.Views.Tone.SidePanels
{
    /// <summary>
    /// Side panel of the tone audiometry test: signals and masking.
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
