using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for JournalIcon.xaml
    /// </summary>
    public partial class JournalIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent loads JournalIcon.xaml; without it the icon renders empty.
        /// </summary>
        public JournalIcon()
        {
            this.InitializeComponent();
        }
    }
}
