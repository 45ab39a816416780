using System.Windows.Controls;

namespace Modules.AudModule.ACT.Views
{
    /// <summary>
    /// Dialog content showing the fitted psychometric function of an ACT run.
    /// </summary>
    public partial class PsychometricView : UserControl
    {
        public PsychometricView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public PsychometricView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
