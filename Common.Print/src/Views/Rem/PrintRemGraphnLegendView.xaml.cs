using System.Windows.Controls;

namespace Common.Print.Views.Rem
{
    /// <summary>
    /// Interaction logic for PrintRemGraphnLegendView.xaml
    /// </summary>
    public partial class PrintRemGraphnLegendView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintRemGraphnLegendView"/> class.
        /// </summary>
        /// <param name="viewModel">
        /// The view Model.
        /// </param>
        public PrintRemGraphnLegendView(object viewModel)
        {
            // DataContext is set before InitializeComponent, so bindings in the XAML resolve
            // against the given source from the start; a null source leaves them to inherit one.
            this.DataContext = viewModel;
            this.InitializeComponent();
        }

        /// <summary>
        /// Parameterless form for XAML and designer use; no data source is set here.
        /// </summary>
        public PrintRemGraphnLegendView()
        {
            this.InitializeComponent();
        }
        #endregion        
    }
}
