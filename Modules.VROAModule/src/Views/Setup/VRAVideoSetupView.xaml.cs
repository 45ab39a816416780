/*
 * Sets the object passed in as the control's data context, and only then loads the control's
 * markup.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// Interaction logic for VRAVideoSetupView.xaml
    /// </summary>
    public partial class VRAVideoSetupView : UserControl
    {
        public VRAVideoSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
