using System.Windows.Controls;

namespace Modules.HitModule.Views.Test
{
    /// <summary>
    /// A frequency test: its state and its graph of curves over frequency.
    /// </summary>
    public partial class FrequencyResponseView : UserControl
    {
        public FrequencyResponseView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
