/*
 * A WPF user control that makes itself its DataContext, then loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons
{
    public partial class Back: UserControl
    {
        public Back()
        {
            DataContext = this;
            InitializeComponent();
        }
    }
}
