/*
 * Takes its data context from the constructor argument and assigns it before the markup loads.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// Interaction logic for VRAVideoDetailsView.xaml
    /// </summary>
    public partial class VRAVideoDetailsView : UserControl
    {
        public VRAVideoDetailsView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
