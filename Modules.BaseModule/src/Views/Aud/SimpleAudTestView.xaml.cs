/*
 * Hosts the simple audiometry test view; the constructor that takes a context sets it before
 * loading the markup.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for SimpleAudTestView.xaml
    /// </summary>
    public partial class SimpleAudTestView : UserControl
    {
        public SimpleAudTestView()
        {
            InitializeComponent();
        }

        public SimpleAudTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
