using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for FolderOpenIcon.xaml
    /// </summary>
    public partial class FolderOpenIcon : UserControl
    {
        /// <summary>
        /// Loads the icon content declared in FolderOpenIcon.xaml.
        /// </summary>
        public FolderOpenIcon()
        {
            InitializeComponent();
        }
    }
}
