using System.Windows.Controls;

namespace Modules.HitModule.Views.Fitting
{
    /// <summary>
    /// A fitting test entry: the view of its fitting test.
    /// </summary>
    public partial class HitFittingTestViewWrapper : UserControl
    {
        public HitFittingTestViewWrapper(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
