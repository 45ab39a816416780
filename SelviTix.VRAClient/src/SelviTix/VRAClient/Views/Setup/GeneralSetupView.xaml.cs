/*
 * A view whose XAML binds to the object passed in, which becomes its DataContext before
 * InitializeComponent loads the markup.
 */
using System.Windows.Controls;

namespace SelviTix.VRAClient.Views.Setup
{
    /// <summary>
    /// Interaction logic for GeneralSetupView.xaml
    /// </summary>
    public partial class GeneralSetupView : UserControl
    {
        public GeneralSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
