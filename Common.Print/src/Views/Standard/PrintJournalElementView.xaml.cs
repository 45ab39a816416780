using System.Windows.Controls;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// The journal text of an element; the cell (PrintCellVM) comes as the inherited DataContext,
    /// and the view reads its element (PrintElementVM).
    /// </summary>
    public partial class PrintJournalElementView : UserControl
    {
        public PrintJournalElementView()
        {
            InitializeComponent();
        }
    }
}
