/*
 * Code-behind for the sampling graph; the view-model constructor sets DataContext before
 * InitializeComponent so XAML bindings resolve against it.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Sampling
{
    /// <summary>
    /// Interaction logic for SamplingGraphView.xaml
    /// </summary>
    public partial class SamplingGraphView : UserControl
    {
        public SamplingGraphView()
        {
            InitializeComponent();
        }

        public SamplingGraphView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
