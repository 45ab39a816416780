using System.Windows.Controls;

namespace Modules.AudModule.Views.SpeechRecognition
{
    /// <summary>
    /// View of the speech recognition test: its speech graph.
    /// </summary>
    public partial class SpeechRecognitionTestView : UserControl
    {
        public SpeechRecognitionTestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public SpeechRecognitionTestView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
