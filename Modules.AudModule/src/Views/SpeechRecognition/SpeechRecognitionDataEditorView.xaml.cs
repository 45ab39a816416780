using System.Windows.Controls;

namespace Modules.AudModule.Views.SpeechRecognition
{
    /// <summary>
    /// Data editor of the speech recognition curves: one score per level.
    /// </summary>
    public partial class SpeechRecognitionDataEditorView : UserControl
    {
        public SpeechRecognitionDataEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data context is set before InitializeComponent so the bindings see it at once.
        /// </summary>
        public SpeechRecognitionDataEditorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
