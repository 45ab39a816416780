/*
 * Code-behind for a XAML user control that loads its markup, optionally taking a data context
 * first.
 */
using System.Windows.Controls;

namespace Common.ElvaNia.Module.Views.Rem
{
    /// <summary>
    /// Interaction logic for REMGraphView.xaml
    /// </summary>
    public partial class RemGraphView : UserControl
    {
        public RemGraphView()
        {
            InitializeComponent();
        }

        public RemGraphView(object context)
        {
            // Assigned before the markup loads, so the markup's bindings start out with this
            // context.
            this.DataContext = context;

            InitializeComponent();
        }
    }
}
