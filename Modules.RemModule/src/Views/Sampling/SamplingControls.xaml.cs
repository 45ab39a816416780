/*
 * Code-behind for the sampling controls; the context overload sets DataContext before
 * InitializeComponent so the XAML binds to it from the start.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Sampling
{
    /// <summary>
    /// Interaction logic for SamplingControls.xaml
    /// </summary>
    public partial class SamplingControls : UserControl
    {
        public SamplingControls()
        {
            InitializeComponent();
        }

        public SamplingControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
