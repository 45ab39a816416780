/*
 * Hosts the simple audiometry side panel; the constructor that takes a context sets it before
 * loading the markup.
 */
using System.Windows.Controls;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for SimpleAudSidePanel.xaml
    /// </summary>
    public partial class SimpleAudSidePanel : UserControl
    {
        public SimpleAudSidePanel()
        {
            InitializeComponent();
        }

        public SimpleAudSidePanel(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
