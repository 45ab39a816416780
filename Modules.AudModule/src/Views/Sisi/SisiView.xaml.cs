/*
 * Hosts the SISI view, and optionally takes a data context before its XAML content loads.
 */
using System.Windows.Controls;

namespace Modules.AudModule.Views.Sisi
{
    /// <summary>
    /// Interaction logic for SisiView.xaml
    /// </summary>
    public partial class SisiView : UserControl
    {
        public SisiView()
        {
            InitializeComponent();
        }
        public SisiView(object context)
        {
            // DataContext is set before InitializeComponent, so bindings created while loading
            // already see it.
            DataContext = context;
            InitializeComponent();
        }

    }
}
