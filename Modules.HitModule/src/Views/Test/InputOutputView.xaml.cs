using System.Windows.Controls;

namespace Modules.HitModule.Views.Test
{
    /// <summary>
    /// The input/output test: its state and its graph of the output over the input level.
    /// </summary>
    public partial class InputOutputView : UserControl
    {
        public InputOutputView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
