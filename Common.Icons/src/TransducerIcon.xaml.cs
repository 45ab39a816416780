using System.Windows.Controls;

namespace Common.Icons
{
    /// <summary>
    /// Interaction logic for TransducerIcon.xaml
    /// </summary>
    public partial class TransducerIcon : UserControl
    {
        /// <summary>
        /// InitializeComponent loads TransducerIcon.xaml and assigns the Root field; call it first.
        /// </summary>
        public TransducerIcon()
        {
            this.InitializeComponent();
        }
    }
}
