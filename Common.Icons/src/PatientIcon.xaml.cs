using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for PatientIcon.xaml
    /// </summary>
    public partial class PatientIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent loads PatientIcon.xaml; without it the icon renders empty.
        /// </summary>
        public PatientIcon()
        {
            this.InitializeComponent();
        }
    }
}
