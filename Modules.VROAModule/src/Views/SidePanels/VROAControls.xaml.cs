/*
 * Side panel control for VROA that can be given its data context before its XAML is loaded.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    /// <summary>
    /// Interaction logic for VROAControls.xaml
    /// </summary>
    public partial class VROAControls : UserControl
    {
        public VROAControls(object context)
        {
            // The context is assigned before InitializeComponent, so it is already in place when
            // the XAML elements are created.
            DataContext = context;
            InitializeComponent();
        }
        public VROAControls()
        {
            InitializeComponent();
        }
    }
}
