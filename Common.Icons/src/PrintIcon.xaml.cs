using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for Print.xaml
    /// </summary>
    public partial class PrintIcon : UserControl
    {
        /// <summary>
        /// The markup lives in Print.xaml; its x:Class must match this class name.
        /// </summary>
        public PrintIcon()
        {
            this.InitializeComponent();
        }
    }
}
