/*
 * A WPF user control whose constructor just loads its compiled XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons
{
    public partial class LoadFromFileIcon: UserControl
    {
        public LoadFromFileIcon()
        {
            InitializeComponent();
        }
    }
}
