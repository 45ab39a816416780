/*
 * Loads the control's markup after assigning the constructor argument as its data context.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    /// <summary>
    /// Interaction logic for VRAOverlays.xaml
    /// </summary>
    public partial class VRAOverlays : UserControl
    {
        public VRAOverlays(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
