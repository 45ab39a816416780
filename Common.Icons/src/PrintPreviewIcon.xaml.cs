using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for PrintPreview.xaml
    /// </summary>
    public partial class PrintPreviewIcon : UserControl
    {
        /// <summary>
        /// The markup lives in PrintPreview.xaml; its x:Class must match this class name.
        /// </summary>
        public PrintPreviewIcon()
        {
            this.InitializeComponent();
        }
    }
}
