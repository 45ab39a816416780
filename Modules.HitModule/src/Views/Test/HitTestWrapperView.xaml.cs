using System.Windows.Controls;

namespace Modules.HitModule.Views.Test
{
    /// <summary>
    /// The HIT tests: the list of tests, the controls of the run (signal, level, start and stop) and the view of the selected test.
    /// </summary>
    public partial class HitTestWrapperView : UserControl
    {
        public HitTestWrapperView(object context = null)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
