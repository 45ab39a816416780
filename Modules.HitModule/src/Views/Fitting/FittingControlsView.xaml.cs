using System.Windows.Controls;

namespace Modules.HitModule.Views.Fitting
{
    /// <summary>
    /// The controls of a fitting test: signal, level, start and stop.
    /// </summary>
    public partial class FittingControlsView : UserControl
    {
        public FittingControlsView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
