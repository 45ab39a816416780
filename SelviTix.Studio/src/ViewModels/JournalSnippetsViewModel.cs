/*
 * Lets the user keep reusable pieces of journal rich text for each module. It reads RTF from an
 * editor's RichTextBox, stores it as snippets in a manager shared by every instance, and writes a
 * chosen snippet back into the editor. Each instance is tied to one editor and one ModuleId, and
 * its commands change only that module's snippets. Each change to the list or to a snippet is
 * followed by a Save call on the manager.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.ViewModels
{
    public class JournalSnippetsViewModel : PropertyChangeHelper
    {
        #region Member Variables

        /// <summary>
        /// Static so every instance shares one manager; the first constructor call creates it and
        /// later ones reuse it.
        /// </summary>
        private static JournalSnippetManager m_snippetManager;
        private readonly JournalEditorViewModel m_editor;
        private readonly ModuleId m_moduleId;
        private ObservableCollection<JournalSnippet> m_snippets;
        private string m_snippetDescription;

        #endregion

        #region Constructors

        public JournalSnippetsViewModel(JournalEditorViewModel editor, ModuleId moduleId)
        {
            if (m_snippetManager == null)
            {
                m_snippetManager = new JournalSnippetManager();
            }
            m_editor = editor;
            m_moduleId = moduleId;

            // Snippets comes from the manager's indexer for this module, and SaveNewSnippet adds
            // new snippets through the same indexer.
            Snippets = m_snippetManager[m_moduleId];

            DeleteSnippetCommand = new Command(DeleteSnippet);
            InsertToJournalCommand = new Command(InsertToJournal);
            OverwriteSnippetCommand = new Command(OverwriteSnippet);
            SaveNewSnippetCommand = new ManualCommand(SaveNewSnippet);
            EditDescriptionCommand = new Command(EditDescription);
        }

        #endregion

        #region Properties

        public ObservableCollection<JournalSnippet> Snippets
        {
            get { return m_snippets; }
            set { SetProperty(value, ref m_snippets); }
        }

        public RichTextBox RichTextBox
        {
            get { return m_editor.RichTextBox; }
        }

        public FlowDocument FlowDocument
        {
            get { return RichTextBox?.Document; }
        }

        public string Description
        {
            get { return m_snippetDescription; }
            set { SetProperty(value, ref m_snippetDescription); }
        }

        public ICommand DeleteSnippetCommand { get; }
        public ICommand InsertToJournalCommand { get; }
        public ICommand OverwriteSnippetCommand { get; }
        public ICommand SaveNewSnippetCommand { get; }
        public ICommand EditDescriptionCommand { get; }

        #endregion

        #region Commands

        private void DeleteSnippet(object o)
        {
            // Commands receive the snippet as their parameter; anything else is ignored.
            if (!(o is JournalSnippet snippet))
            {
                return;
            }

            // Removes the snippet from the manager's dictionary entry for this module; Save still
            // runs when the module has no entry.
            if (m_snippetManager.Snippets.TryGetValue(m_moduleId, out var snippets))
            {
                snippets.Remove(snippet);
            }

            m_snippetManager.Save();
        }

        private void InsertToJournal(object o)
        {
            if (!(o is JournalSnippet snippet))
            {
                return;
            }

            InsertJournalRtf(snippet.RtfString);
        }

        #endregion

        #region Methods

        private void InsertJournalRtf(string rtf)
        {
            // A read-only editor is never modified, and blank or whitespace RTF is also skipped.
            if (m_editor.IsReadOnly)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(rtf))
            {
                RtfHelper.SetBytes(RtfHelper.ToBytes(rtf), RichTextBox.Selection);
                // Collapses the selection to an empty range at its end point, so no text is left
                // selected after the insert.
                RichTextBox.Selection.Select(RichTextBox.Selection.End, RichTextBox.Selection.End);
            }
        }

        private string GetJournalRtf()
        {
            // An empty document yields null, which makes SaveNewSnippet return without adding
            // anything.
            if (FlowDocument.Blocks.Count == 0)
            {
                return null;
            }

            TextRange selection = RichTextBox.Selection;

            // With nothing selected, the whole document is captured; otherwise only the selection
            // is, so selecting one paragraph makes just that paragraph the snippet.
            if (selection.IsEmpty)
            {
                selection = new TextRange(FlowDocument.ContentStart, FlowDocument.ContentEnd);
            }

            return RtfHelper.ToString(RtfHelper.GetBytes(selection));
        }
        
        #endregion

        #region Commands

        private void OverwriteSnippet(object o)
        {
            if (!(o is JournalSnippet snippet))
            {
                return;
            }

            // The existing snippet's description and text are replaced with the current
            // Description and the editor's selection or document; if the document has no blocks,
            // RtfString becomes null.
            snippet.Description = Description;
            snippet.RtfString = GetJournalRtf();
            m_snippetManager.Save();
        }

        private void SaveNewSnippet()
        {
            var rtf = GetJournalRtf();
            if (string.IsNullOrEmpty(rtf))
            {
                return;
            }

            var newSnippet = new JournalSnippet
            {
                RtfString = rtf,
                Description = Description
            };

            m_snippetManager[m_moduleId].Add(newSnippet);
            m_snippetManager.Save();
        }

        private void EditDescription(object o)
        {
        }

        #endregion
    }
}
