/*
 * Code-behind for the Recd side panel controls; the context constructor assigns DataContext before
 * InitializeComponent so XAML bindings resolve against it.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Recd.Sidepanels
{
    /// <summary>
    /// Interaction logic for recdcontrols.xaml
    /// </summary>
    public partial class RecdControls : UserControl
    {
        public RecdControls()
        {
            InitializeComponent();
        }

        public RecdControls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
