/*
 * Code-behind for the shared overlays; the context constructor sets DataContext before
 * InitializeComponent so bindings resolve against that object.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for Overlays.xaml
    /// </summary>
    public partial class Overlays : UserControl
    {
        public Overlays()
        {
            InitializeComponent();
        }

        public Overlays(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
