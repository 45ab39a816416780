using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for SaveIcon.xaml
    /// </summary>
    public partial class SaveIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent loads SaveIcon.xaml; without it the icon renders empty.
        /// </summary>
        public SaveIcon()
        {
            this.InitializeComponent();
        }
    }
}
