/*
 * Code-behind for the ReXr side panel controls; the context overload sets DataContext before
 * InitializeComponent so bindings resolve against it.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.ReXr.Sidepanels
{
    /// <summary>
    /// Interaction logic for controls.xaml
    /// </summary>
    public partial class Controls : UserControl
    {
        public Controls()
        {
            InitializeComponent();
        }

        public Controls(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
