using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for Information.xaml
    /// </summary>
    public partial class Information : UserControl
    {
        /// <summary>
        /// Loads the icon content declared in Information.xaml.
        /// </summary>
        public Information()
        {
            InitializeComponent();
        }
    }
}
