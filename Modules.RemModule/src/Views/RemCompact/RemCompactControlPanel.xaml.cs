/*
 * Code-behind for the compact control panel, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Modules.RemModule.Views.RemCompact
{
    public partial class RemCompactControlPanel : UserControl
    {
        public RemCompactControlPanel()
        {
            InitializeComponent();
        }
    }
}
