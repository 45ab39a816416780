/*
 * Hosts the audiometry test view, and optionally takes its data context before loading.
 */
using System.Windows.Controls;

namespace Modules.AudModule.Views.Tone
{
    /// <summary>
    /// Interaction logic for AudiometryTestView.xaml
    /// </summary>
    public partial class AudiometryTestView : UserControl
    {
        public AudiometryTestView()
        {
            InitializeComponent();
        }
        public AudiometryTestView(object context)
        {
            // DataContext is assigned first, so bindings resolve against it during
            // InitializeComponent.
            DataContext = context;
            InitializeComponent();
        }
    }
}
