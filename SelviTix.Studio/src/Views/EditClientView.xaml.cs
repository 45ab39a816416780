using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// The fields of the client being created or edited.
    /// </summary>
    public partial class EditClientView : UserControl
    {
        public EditClientView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
