using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for LogIcon.xaml
    /// </summary>
    public partial class LogIcon : UserControl
    {
        /// <summary>
        /// Loads the icon content declared in LogIcon.xaml.
        /// </summary>
        public LogIcon()
        {
            InitializeComponent();
        }
    }
}
