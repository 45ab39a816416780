using System.Windows.Controls;

namespace Modules.AudModule.Tinnitus.Views
{
    /// <summary>
    /// Side panel of the tinnitus test: signals and storing.
    /// </summary>
    public partial class TinControls : UserControl
    {
        public TinControls()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public TinControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
