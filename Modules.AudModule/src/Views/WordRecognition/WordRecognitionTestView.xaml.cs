using System.Windows.Controls;

namespace Modules.AudModule.Views.WordRecognition
{
    /// <summary>
    /// View of the word recognition test: its speech graph.
    /// </summary>
    public partial class WordRecognitionTestView : UserControl
    {
        public WordRecognitionTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public WordRecognitionTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
