/*
 * Hosts the create-new dialog; the constructor that takes a context sets it as DataContext before
 * loading the markup.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Common
{
    /// <summary>
    /// Interaction logic for CreateNewDialogView.xaml
    /// </summary>
    public partial class CreateNewDialogView : UserControl
    {
        public CreateNewDialogView()
        {
            InitializeComponent();
        }

        public CreateNewDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
