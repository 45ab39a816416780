using System.Windows.Controls;

namespace SelviTix.Studio.Views
{
    /// <summary>
    /// The device chosen for each kind of hardware the shown modules need.
    /// </summary>
    public partial class HardwareSelectorView : UserControl
    {
        public HardwareSelectorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
