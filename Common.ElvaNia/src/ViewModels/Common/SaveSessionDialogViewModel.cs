/*
 * Dialog view model that asks whether to save session data, offering Cancel, No and Yes buttons
 * and an optional new-session choice, and that builds its own view.
 */
using System.Reflection;
using Common.Data.Common.Views;
using Common.Icons;
using Common.SuiteTools;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Common {
    public class SaveSessionDialogViewModel : BaseDialogViewModel {
        public SaveSessionDialogViewModel(string text, bool showNewSession, string title = default) {
            m_showNewSession = showNewSession;
            // The title is the localized save caption, with ": " and the given title appended only
            // when that title is non-empty.
            Title = SuiteProps.ResourceString("Save_Data") + (!string.IsNullOrEmpty(title) ? $": {title}" : string.Empty);
            Text = text;
            Icon = new SaveIcon();
            // Any buttons set up by the base class are discarded, so only these three appear, in
            // this order.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.Cancel));
            Buttons.Add(new DialogButton(ButtonType.No));
            Buttons.Add(new DialogButton(ButtonType.Yes));
        }

        /// <summary>
        /// Picks one of two localized questions depending on whether the question concerns unsaved
        /// changes.
        /// </summary>
        public SaveSessionDialogViewModel(bool askUnsaved, bool showNewSession, string title = default) :
            this(SuiteProps.ResourceString(askUnsaved ? "Save_Data_Unsaved_Question" : "Save_Data_Question"), showNewSession, title) { }

        private string m_text;

        public string Text {
            get => m_text;
            set => SetProperty(value, ref m_text);
        }

        private bool m_showNewSession;

        public bool ShowNewSession {
            get => m_showNewSession;
            set => SetProperty(value, ref m_showNewSession);
        }

        private bool m_newSession;

        public bool NewSession {
            get => m_newSession;
            set => SetProperty(value, ref m_newSession);
        }

        /// <summary>
        /// The view is created on demand and receives this instance.
        /// </summary>
        protected override System.Windows.FrameworkElement GenerateView() => new SaveSessionDialogView(this);
    }
}
