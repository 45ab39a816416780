/*
 * Stores the constructor argument as the control's data context before the markup is loaded by
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    /// <summary>
    /// Interaction logic for VROATraditionalControls.xaml
    /// </summary>
    public partial class VROATraditionalControls : UserControl
    {
        public VROATraditionalControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
