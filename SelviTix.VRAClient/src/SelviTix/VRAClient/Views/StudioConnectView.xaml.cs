/*
 * A view whose XAML binds to the object passed in, which becomes its DataContext before
 * InitializeComponent loads the markup.
 */
using System.Windows.Controls;

namespace SelviTix.VRAClient.Views
{
    /// <summary>
    /// Interaction logic for StudioConnectView.xaml
    /// </summary>
    public partial class StudioConnectView : UserControl
    {
        public StudioConnectView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
