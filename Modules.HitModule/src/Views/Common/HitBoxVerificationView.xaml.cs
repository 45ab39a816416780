using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// The verification of the test box: its state and the single sweeps it can run.
    /// </summary>
    public partial class HitBoxVerificationView : UserControl
    {
        public HitBoxVerificationView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
