using System.Windows.Controls;

namespace SelviTix.Studio.Views.Setup
{
    /// <summary>
    /// The system's sound and device panels, below the hardware settings.
    /// </summary>
    public partial class HardwareExSetupView : UserControl
    {
        public HardwareExSetupView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
