using System.Windows.Controls;

namespace Modules.AudModule.Views.Tone.Setup
{
    /// <summary>
    /// Setup tab of the common sounds drawn on the audiogram.
    /// </summary>
    public partial class CommonSoundSetup : UserControl
    {
        public CommonSoundSetup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public CommonSoundSetup(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
