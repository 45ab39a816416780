/*
 * A WPF user control that loads its XAML markup on construction.
 */
using System.Windows.Controls;

namespace Common.Icons {
    public partial class SelviTixStudioLogo: UserControl {
        public SelviTixStudioLogo() {
            this.InitializeComponent();
        }
    }
}
