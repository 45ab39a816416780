using System.Windows.Controls;

namespace Modules.HitModule.Views.Common
{
    /// <summary>
    /// The legends of a HIT test's curves, the right ear's beside the left ear's; the test is the
    /// inherited DataContext.
    /// </summary>
    public partial class HitLegendsView : UserControl
    {
        public HitLegendsView()
        {
            InitializeComponent();
        }
    }
}
