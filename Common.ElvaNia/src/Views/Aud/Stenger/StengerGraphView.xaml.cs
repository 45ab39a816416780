using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Aud.Stenger
{
    /// <summary>
    ///     Interaction logic for StengerGraphView.xaml
    /// </summary>
    public partial class StengerGraphView : UserControl
    {
        #region Constructor & Destructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="StengerGraphView" /> class.
        /// </summary>
        public StengerGraphView()
        {
            // Parameterless constructor used when the view is created from XAML.
            InitializeComponent();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="StengerGraphView" /> class.
        /// </summary>
        public StengerGraphView(object viewModel)
        {
            // DataContext is set before InitializeComponent, so bindings resolve against the given
            // view model immediately.
            DataContext = viewModel;
            InitializeComponent();
        }

        #endregion Constructor & Destructor
    }
}
