using System.Windows.Controls;

namespace Modules.HitModule.Views.Test
{
    /// <summary>
    /// The attack and release test: its state and its graph of the level over time.
    /// </summary>
    public partial class AttackReleaseView : UserControl
    {
        public AttackReleaseView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
