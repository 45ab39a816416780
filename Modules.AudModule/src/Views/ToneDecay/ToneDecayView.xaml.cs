/*
 * View whose context constructor sets DataContext before InitializeComponent, so markup bindings
 * find it already present.
 */
using System.Windows.Controls;

namespace Modules.AudModule.Views.ToneDecay
{
    public partial class ToneDecayView : UserControl
    {
        public ToneDecayView() => InitializeComponent();

        public ToneDecayView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
