/*
 * Loads the control's markup; no data context is set here, so it is inherited from the parent
 * element.
 */
using System.Windows.Controls;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// Interaction logic for VRARewardVideoSelectorView.xaml
    /// </summary>
    public partial class VRARewardVideoSelectorView : UserControl
    {
        public VRARewardVideoSelectorView()
        {
            InitializeComponent();
        }
    }
}
