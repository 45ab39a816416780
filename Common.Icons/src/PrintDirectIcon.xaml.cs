using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for PrintDirect.xaml
    /// </summary>
    public partial class PrintDirectIcon : UserControl
    {
        /// <summary>
        /// The markup lives in PrintDirect.xaml; its x:Class must match this class name.
        /// </summary>
        public PrintDirectIcon()
        {
            this.InitializeComponent();
        }
    }
}
