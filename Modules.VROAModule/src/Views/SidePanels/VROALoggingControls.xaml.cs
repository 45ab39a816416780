/*
 * Assigns the object it is given as the control's data context, then loads the control's markup.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.SidePanels
{
    /// <summary>
    /// Interaction logic for VROALoggingControls.xaml
    /// </summary>
    public partial class VROALoggingControls : UserControl
    {
        public VROALoggingControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
