/*
 * Code-behind for a control that groups monitors, with no logic of its own beyond building its
 * XAML. Passing a context to the second constructor sets DataContext before the content is built.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for ProbeStateMonitorsView.xaml
    /// </summary>
    public partial class ProbeStateMonitorsView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public ProbeStateMonitorsView()
        {
            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////

        public ProbeStateMonitorsView(object context)
        {
            // The order matters: the context is in place before InitializeComponent creates the
            // bound elements.
            DataContext = context;

            InitializeComponent();
        }
    }
}
