using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Hit
{
    /// <summary>
    /// Interaction logic for AttackReleaseGraphView.xaml
    /// </summary>
    public partial class AttackReleaseGraphView : UserControl
    {
        /// <summary>
        /// Plain constructor for the designer; the view-model is set from outside.
        /// </summary>
        public AttackReleaseGraphView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The designer passing in a view-model is going to be deprecated...
        /// </summary>
        /// <param name="viewModel"></param>
        public AttackReleaseGraphView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
