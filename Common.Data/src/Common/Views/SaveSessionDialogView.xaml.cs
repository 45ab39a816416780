using System.Windows.Controls;

namespace Common.Data.Common.Views
{
    /// <summary>
    /// View of the save-session question: the text, and the choice to save as a new session where
    /// the view model shows it.
    /// </summary>
    public partial class SaveSessionDialogView : UserControl
    {
        public SaveSessionDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
