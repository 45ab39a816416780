using System.Windows.Controls;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// Interaction logic for VRAPlaylistView.xaml
    /// </summary>
    public partial class VRAPlaylistView : UserControl
    {
        public VRAPlaylistView()
        {
            InitializeComponent();
        }
    }
}
