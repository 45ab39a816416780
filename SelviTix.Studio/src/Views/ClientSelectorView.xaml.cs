using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// The client list with its filter, the selected client's sessions and the client commands.
    /// </summary>
    public partial class ClientSelectorView : UserControl
    {
        public ClientSelectorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
