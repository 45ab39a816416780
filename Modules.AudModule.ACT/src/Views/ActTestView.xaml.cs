using System.Windows.Controls;

namespace Modules.AudModule.ACT.Views
{
    /// <summary>
    /// View of the ACT test: the contrast level of each trial and the score.
    /// </summary>
    public partial class ActTestView : UserControl
    {
        public ActTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public ActTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
