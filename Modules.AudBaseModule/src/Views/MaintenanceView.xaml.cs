/*
 * Code-behind for a maintenance view that moves keyboard focus to its title element once loaded,
 * optionally taking a data context before the markup is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
    public partial class MaintenanceView : UserControl
    {
        public MaintenanceView()
        {
            Loaded += (s, e) => Title.Focus();
            InitializeComponent();
        }

        public MaintenanceView(object context)
        {
            DataContext = context;
            Loaded += (s, e) => Title.Focus();
            InitializeComponent();
        }
    }
}
