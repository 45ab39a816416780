/*
 * Hosts the hearing loss region setup, and optionally takes its data context before loading.
 */
using System.Windows.Controls;

namespace Modules.AudModule.Views.Tone.Setup
{
    public partial class HearingLossRegionSetup : UserControl
    {
        public HearingLossRegionSetup()
        {
            InitializeComponent();
        }
        public HearingLossRegionSetup(object context)
        {
            // The context is set before the XAML loads, so its bindings pick it up right away.
            DataContext = context;
            InitializeComponent();
        }
    }
}
