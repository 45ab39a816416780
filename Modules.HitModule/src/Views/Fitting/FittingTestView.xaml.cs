using System.Windows.Controls;

namespace Modules.HitModule.Views.Fitting
{
    /// <summary>
    /// A fitting test: its state and its graphs, one a side.
    /// </summary>
    public partial class FittingTestView : UserControl
    {
        public FittingTestView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
