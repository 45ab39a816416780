/*
 * A user control given its data context by the caller; the context is set before the XAML content
 * loads.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCommon
{
    /// <summary>
    /// Interaction logic for RemMicManualEnterDialogView.xaml
    /// </summary>
    public partial class RemMicManualEnterDialogView : UserControl
    {
        public RemMicManualEnterDialogView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
