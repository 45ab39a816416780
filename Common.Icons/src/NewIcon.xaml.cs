using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for NewIcon.xaml
    /// </summary>
    public partial class NewIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent loads NewIcon.xaml; without it the icon renders empty.
        /// </summary>
        public NewIcon()
        {
            this.InitializeComponent();
        }
    }
}
