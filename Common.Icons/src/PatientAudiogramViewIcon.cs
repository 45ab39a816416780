using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for PatientAudiogramViewIcon.xaml
    /// </summary>
    public partial class PatientAudiogramViewIcon : UserControl
    {
        /// <summary>
        /// Loads the icon content declared in PatientAudiogramViewIcon.xaml.
        /// </summary>
        public PatientAudiogramViewIcon()
        {
            InitializeComponent();
        }
    }
}
