/*
 * Loads this control's markup, with the object passed in already set as its data context.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// Interaction logic for VRAPlaylistSetupView.xaml
    /// </summary>
    public partial class VRAPlaylistSetupView : UserControl
    {
        public VRAPlaylistSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
