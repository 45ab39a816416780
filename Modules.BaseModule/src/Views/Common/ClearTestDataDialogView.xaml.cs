/*
 * Hosts the dialog for clearing test data; the constructor that takes a context sets it before the
 * markup is loaded.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Interaction logic for ClearTestDataDialogView.xaml
    /// </summary>
    public partial class ClearTestDataDialogView : UserControl
    {
        public ClearTestDataDialogView()
        {
            InitializeComponent();
        }

        public ClearTestDataDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
