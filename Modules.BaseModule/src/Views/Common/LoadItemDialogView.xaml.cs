/*
 * Hosts the load-item dialog; the constructor that takes a context sets it as DataContext before
 * loading the markup.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Interaction logic for LoadItemDialogView.xaml
    /// </summary>
    public partial class LoadItemDialogView : UserControl
    {
        public LoadItemDialogView()
        {
            InitializeComponent();
        }

        public LoadItemDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
