/*
 * Code-behind for the sampling test view; the context constructor assigns DataContext before
 * InitializeComponent, so bindings see it as the XAML loads.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Sampling
{
    /// <summary>
    /// Interaction logic for SamplingTestView.xaml
    /// </summary>
    public partial class SamplingTestView : UserControl
    {
        public SamplingTestView()
        {
            InitializeComponent();
        }

        public SamplingTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
