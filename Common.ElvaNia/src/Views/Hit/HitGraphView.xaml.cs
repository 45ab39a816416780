using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Hit
{
    /// <summary>
    /// A view for visualizing attack and release tests.
    /// </summary>
    public partial class HitGraphView : UserControl
    {
        #region Methods

        public HitGraphView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The designer passing in a view-model is going to be deprecated...
        /// </summary>
        /// <param name="viewModel"></param>
        public HitGraphView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
        #endregion


    }
}
