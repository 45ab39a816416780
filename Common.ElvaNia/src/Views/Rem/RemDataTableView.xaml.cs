using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Rem
{
    /// <summary>
    /// The REM data tables: per ear, one row of levels per curve at the table frequencies.
    /// </summary>
    public partial class RemDataTableView : UserControl
    {
        public RemDataTableView()
        {
            InitializeComponent();
        }

        public RemDataTableView(object viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
