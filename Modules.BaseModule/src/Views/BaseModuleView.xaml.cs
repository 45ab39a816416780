/*
 * Code-behind for a user control; the context constructor sets DataContext before
 * InitializeComponent, so the content built from markup inherits it from the start.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.BaseModule.Views
{
    /// <summary>
    /// Interaction logic for BaseModuleView.xaml
    /// </summary>
    public partial class BaseModuleView : UserControl
    {
        public BaseModuleView()
        {
            InitializeComponent();
        }

        public BaseModuleView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
