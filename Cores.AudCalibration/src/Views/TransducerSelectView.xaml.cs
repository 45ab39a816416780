/*
 * Sets the given transducer selection view model as DataContext before InitializeComponent creates
 * the XAML bindings.
 */
using System.Windows.Controls;

using Cores.AudCalibration.ViewModels;

namespace Cores.AudCalibration.Views
{
    public partial class TransducerSelectView : UserControl
    {
        public TransducerSelectView(TransducerSelectViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
