/*
 * Hosts the shown-tests view; the constructor that takes a context sets it before the markup
 * loads.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views
{
    /// <summary>
    /// Interaction logic for ShownTestView.xaml
    /// </summary>
    public partial class ShownTestView : UserControl
    {
        public ShownTestView()
        {
            InitializeComponent();
        }

        public ShownTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
