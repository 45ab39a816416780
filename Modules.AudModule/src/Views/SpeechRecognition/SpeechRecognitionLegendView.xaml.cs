/*
 * Code-behind for the speech recognition legend; it moves keyboard focus to the comment box.
 */
using System;
using System.Windows.Controls;

namespace Modules.AudModule.Views.SpeechRecognition
{
    /// <summary>
    /// Interaction logic for SpeechRecognitionLegendView.xaml
    /// </summary>
    public partial class SpeechRecognitionLegendView : UserControl
    {
        public SpeechRecognitionLegendView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the edit-comment element opens, focus moves to CommentTextBox so the user can type
        /// at once.
        /// </summary>
        private void EditComment_OnOpened(object sender, EventArgs e)
        {
            CommentTextBox.Focus();
        }
    }
}
