/*
 * Hosts the speech banana setup, and optionally takes its data context before loading.
 */
using System.Windows.Controls;
using Modules.AudModule.ViewModels.Tone.Setup;

namespace Modules.AudModule.Views.Tone.Setup
{
    public partial class SpeechBananaSetup : UserControl
    {
        public SpeechBananaSetup()
        {
            InitializeComponent();
        }
        public SpeechBananaSetup(object context)
        {
            // The context is assigned before InitializeComponent, so bindings attach to it as they
            // are created.
            DataContext = context;
            InitializeComponent();
        }
    }
}
