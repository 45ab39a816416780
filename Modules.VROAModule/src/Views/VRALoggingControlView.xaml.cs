/*
 * Loads the control's markup, either with an inherited data context through the parameterless
 * constructor or with the object passed to the other constructor.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// Interaction logic for VRALoggingControlView.xaml
    /// </summary>
    public partial class VRALoggingControlView : UserControl
    {
        public VRALoggingControlView()
        {
            InitializeComponent();
        }

        public VRALoggingControlView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
