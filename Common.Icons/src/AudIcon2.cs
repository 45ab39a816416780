using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for AudIcon2.xaml
    /// </summary>
    public partial class AudIcon2 : UserControl
    {
        /// <summary>
        /// Loads the icon content declared in AudIcon2.xaml.
        /// </summary>
        public AudIcon2()
        {
            InitializeComponent();
        }
    }
}
