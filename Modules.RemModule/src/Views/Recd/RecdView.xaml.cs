/*
 * Code-behind for the Recd view; the context constructor sets DataContext first, then loads the
 * XAML that binds to it.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.Recd
{
    /// <summary>
    /// Interaction logic for recdview.xaml
    /// </summary>
    public partial class RecdView : UserControl
    {
        public RecdView()
        {
            InitializeComponent();
        }

        public RecdView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
