using System.Windows.Controls;

namespace Modules.LsmModule.Views.LiveSpeechMap
{
    public partial class LsmView : UserControl
    {
        public LsmView(object context)
        {
            // Set before InitializeComponent so the bindings of the XAML resolve against it.
            DataContext = context;
            InitializeComponent();
        }
    }
}
