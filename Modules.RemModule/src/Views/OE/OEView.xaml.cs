/*
 * Code-behind for the OE view; the context constructor sets DataContext before InitializeComponent
 * so XAML bindings resolve against it.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.OE
{
    /// <summary>
    /// Interaction logic for oeview.xaml
    /// </summary>
    public partial class OEView : UserControl
    {
        public OEView()
        {
            InitializeComponent();
        }

        public OEView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
