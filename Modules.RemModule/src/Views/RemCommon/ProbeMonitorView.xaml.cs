/*
 * A user control that takes its data context from the caller and sets it before its XAML content
 * is loaded.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for ProbeMonitorView.xaml
    /// </summary>
    public partial class ProbeMonitorView : UserControl
    {
        public ProbeMonitorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
