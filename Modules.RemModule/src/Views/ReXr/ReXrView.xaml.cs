/*
 * Code-behind for the ReXr view; the context constructor assigns DataContext before
 * InitializeComponent, so bindings see it immediately.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.ReXr
{
    /// <summary>
    /// Interaction logic for rexrview.xaml
    /// </summary>
    public partial class ReXrView : UserControl
    {
        public ReXrView()
        {
            InitializeComponent();
        }

        public ReXrView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
