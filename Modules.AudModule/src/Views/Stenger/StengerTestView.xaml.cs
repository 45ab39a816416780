/*
 * View whose context constructor sets DataContext before InitializeComponent, so markup bindings
 * find it already present.
 */
using System.Windows.Controls;

namespace Modules.AudModule.Views.Stenger
{
    public partial class StengerTestView : UserControl
    {
        public StengerTestView() => InitializeComponent();

        public StengerTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
