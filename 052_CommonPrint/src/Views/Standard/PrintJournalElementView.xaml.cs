using System.Windows.Controls;

namespace Common.Print.Views.Standard
{
    /// <summary>
    /// The journal text of an element; the element view model comes as the inherited DataContext.
    /// </summary>
    public partial class PrintJournalElementView : UserControl
    {
        public PrintJournalElementView()
        {
            InitializeComponent();
        }
    }
}
