/*
 * Loads the control's markup once the object it is given is set as its data context.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VROATestView.xaml
    /// </summary>
    public partial class VROATestView : UserControl
    {
        public VROATestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
