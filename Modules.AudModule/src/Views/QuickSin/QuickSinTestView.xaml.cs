using System.Windows.Controls;

namespace Modules.AudModule.Views.QuickSin
{
    /// <summary>
    /// View of the QuickSIN test: the sentences of the selected list with their scoreable words.
    /// </summary>
    public partial class QuickSinTestView : UserControl
    {
        public QuickSinTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public QuickSinTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
