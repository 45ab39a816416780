using System.Windows.Controls;

namespace Modules.AudModule.Tinnitus.Views
{
    /// <summary>
    /// View of the tinnitus test: its graph.
    /// </summary>
    public partial class TinnitusTestView : UserControl
    {
        public TinnitusTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public TinnitusTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
