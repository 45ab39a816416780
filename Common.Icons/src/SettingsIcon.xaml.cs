/*
 * Code-behind for a settings icon control with no state of its own; its constructor only loads the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for SettingsIcon.xaml
    /// </summary>
    public partial class SettingsIcon : UserControl
    {
        public SettingsIcon()
        {
            InitializeComponent();
        }
    }
}
