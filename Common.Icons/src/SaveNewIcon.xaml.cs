using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for SaveNewIcon.xaml
    /// </summary>
    public partial class SaveNewIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent loads SaveNewIcon.xaml; without it the icon renders empty.
        /// </summary>
        public SaveNewIcon()
        {
            this.InitializeComponent();
        }
    }
}
