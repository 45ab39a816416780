using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Hit
{
    /// <summary>
    /// Interaction logic for InputOutputGraphView.xaml
    /// </summary>
    public partial class InputOutputGraphView : UserControl
    {
        public InputOutputGraphView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The designer passing in a view-model is going to be deprecated...
        /// </summary>
        /// <param name="viewModel"></param>
        public InputOutputGraphView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
