using System.Windows.Controls;
using Common.Interfaces.Enums;

namespace Modules.LsmModule.Views.LiveSpeechMap
{
    public partial class LsmView : UserControl
    {
        public LsmView(object context)
        {
            // Set before InitializeComponent so the bindings of the XAML resolve against it.
            DataContext = context;
            InitializeComponent();
            // The live speech map draws its peaks or its LTAS.
            CurveTypes.ItemsSource = new[] { LsmCurveType.Peaks, LsmCurveType.Ltas };
        }
    }
}
