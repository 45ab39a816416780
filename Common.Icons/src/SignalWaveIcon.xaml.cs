/*
 * A WPF user control whose constructor does nothing beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons
{
    public partial class SignalWaveIcon: UserControl
    {
        public SignalWaveIcon ()
        {
            InitializeComponent();
        }
    }
}
