/*
 * View model for a Yes/No/Cancel dialog that asks whether to save data, also exposing whether a
 * new-session option is shown and chosen. The title is a localized save caption, followed by ": "
 * and the given title when that is non-empty, and the question text is either passed in or chosen
 * by the second constructor.
 */
using Common.Data.Common.Views;
using Common.Icons;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using System.Windows;

namespace Common.Data.Common
{
    public class SaveSessionDialogViewModel : BaseDialogViewModel
    {
        private string m_text;
        private bool m_showNewSession;
        private bool m_newSession;

        public SaveSessionDialogViewModel(string text, bool showNewSession, string title = null)
        {
            m_showNewSession = showNewSession;
            Title = SuiteProps.ResourceString("Save_Data") + (title?.Length > 0 ? (": " + title) : string.Empty);
            Text = text;
            Icon = new SaveIcon();

            // Replaces any buttons set up by the base dialog with exactly Yes, No and Cancel, in
            // that order.
            Buttons.Clear();
            DialogButton[] buttons = new DialogButton[] { new DialogButton(ButtonType.Yes), new DialogButton(ButtonType.No), new DialogButton(ButtonType.Cancel) };
            foreach (var button in buttons) Buttons.Add(button);
        }

        /// <summary>
        /// askUnsaved selects the resource wording that mentions unsaved data.
        /// </summary>
        public SaveSessionDialogViewModel(bool askUnsaved, bool showNewSession, string title = null) : this(SuiteProps.ResourceString(askUnsaved ? "Save_Data_Unsaved_Question" : "Save_Data_Question"), showNewSession, title) { }


        public string Text
        {
            get => m_text; set => SetProperty(value, ref m_text);
        }

        public bool ShowNewSession
        {
            get => m_showNewSession; set => SetProperty(value, ref m_showNewSession);
        }

        /// <summary>
        /// Set through SetProperty so bindings in the view are notified of each change.
        /// </summary>
        public bool NewSession { get => m_newSession; set => SetProperty(value, ref m_newSession); }

        protected override FrameworkElement GenerateView() => new SaveSessionDialogView(this);
    }
}
