/*
 * Code-behind for a single monitor control that holds no logic and only builds its XAML content. A
 * second constructor takes any object as DataContext and assigns it before the content is created.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for ProbeStateMonitorView.xaml
    /// </summary>
    public partial class ProbeStateMonitorView : UserControl
    {
        //////////////////////////////////////////////////////////////////////////

        public ProbeStateMonitorView()
        {
            InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////////

        public ProbeStateMonitorView(object context)
        {
            // Assigned before InitializeComponent so the elements built there inherit this context
            // immediately.
            DataContext = context;

            InitializeComponent();
        }
    }
}
