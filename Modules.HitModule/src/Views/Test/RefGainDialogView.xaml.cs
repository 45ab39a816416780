using System.Windows.Controls;

namespace Modules.HitModule.Views.Test
{
    /// <summary>
    /// The reference gain setting: the target gain and the gain measured now (the dialog is its data context).
    /// </summary>
    public partial class RefGainDialogView : UserControl
    {
        public RefGainDialogView(object context = null)
        {
            // Without a context the dialog window's DataContext is inherited.
            if (context != null)
                DataContext = context;
            InitializeComponent();
        }
    }
}
