/*
 * A WPF user control whose markup bindings resolve against the control itself, set before loading.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons
{
    public partial class CloseIcon: UserControl
    {
        public CloseIcon()
        {
            DataContext = this;
            InitializeComponent();
        }
    }
}
