/*
 * Legend view that moves keyboard focus into the comment text box when the edit-comment element
 * raises Opened.
 */
using System;
using System.Windows.Controls;

namespace Modules.AudModule.Views.WordRecognition
{
    public partial class WordRecognitionLegendView : UserControl
    {
        public WordRecognitionLegendView() => InitializeComponent();

        private void EditComment_OnOpened(object sender, EventArgs e) => CommentTextBox.Focus();
    }
}
