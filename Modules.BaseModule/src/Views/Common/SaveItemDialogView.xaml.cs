/*
 * Code-behind for a save-item dialog view; when given a context, that context becomes the
 * DataContext before InitializeComponent builds the markup content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Interaction logic for SaveItemDialogView.xaml
    /// </summary>
    public partial class SaveItemDialogView : UserControl
    {
        public SaveItemDialogView()
        {
            InitializeComponent();
        }

        public SaveItemDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
