/*
 * Data editor view; the context constructor assigns DataContext before InitializeComponent, so
 * bindings created by the markup see it immediately.
 */
using System.Windows.Controls;

namespace Modules.AudModule.Views.WordRecognition
{
    public partial class WordRecognitionDataEditorView : UserControl
    {
        public WordRecognitionDataEditorView() => InitializeComponent();

        public WordRecognitionDataEditorView(object context)
        {
            DataContext = context;
            InitializeComponent();
        }
    }
}
