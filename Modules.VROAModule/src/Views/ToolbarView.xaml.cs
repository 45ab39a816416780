/*
 * Sets the given object as data context, then loads the markup of this control.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for ToolbarView.xaml
    /// </summary>
    public partial class ToolbarView : UserControl
    {
        public ToolbarView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
