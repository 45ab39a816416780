using System.Windows.Controls;

namespace Modules.ImpModule.Views.Reflex
{
    public partial class ReflexView : UserControl
    {
        public ReflexView(object context)
        {
            // Set before InitializeComponent so the bindings of the XAML resolve against it.
            DataContext = context;
            InitializeComponent();
        }
    }
}
