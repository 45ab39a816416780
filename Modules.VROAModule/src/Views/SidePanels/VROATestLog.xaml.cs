/*
 * Loads the control's markup with the given object set beforehand as its data context.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    /// <summary>
    /// Interaction logic for VROATestLog.xaml
    /// </summary>
    public partial class VROATestLog : UserControl
    {
        public VROATestLog(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
