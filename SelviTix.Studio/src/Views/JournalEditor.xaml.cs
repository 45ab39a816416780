/*
 * Journal editor window: on load it hands its RichTextBox to a JournalEditorViewModel, maps Ctrl+Z
 * and Ctrl+Shift+Z to undo and redo, clears the model's current journal on close and opens a
 * snippets window on demand.
 */
using System.Diagnostics.CodeAnalysis;
 using System.Windows.Interop;

namespace SelviTix.Studio.Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Common.SelviTixStyle.Controls;
    using SelviTix.Studio.ViewModels;

    /// <summary>
    /// Interaction logic for JournalEditor.xaml
    /// </summary>
    public partial class JournalEditor : StyledWindow {
        public JournalEditor() {
            // Subscribed before InitializeComponent; the model only gets the box if the
            // DataContext is a JournalEditorViewModel by load time.
            this.Loaded += (s, e) => {
                if (s is FrameworkElement element) {
                    if (element.DataContext is JournalEditorViewModel vm) {
                        vm.RichTextBox = this.RichTextBox;
                    }
                }
            };
            this.InitializeComponent();
        }

        internal void OnClosed(object sender, EventArgs e) {
            if (this.DataContext is JournalEditorViewModel viewModel) {
                viewModel.CurrentJournal = null;
            }
        }

        internal void OnKeyDown(object sender, KeyEventArgs e) {
            // Holding Alt or Windows cancels the shortcut; Ctrl+Shift+Z redoes, while Ctrl+Z alone
            // undoes.
            if (e.Key == Key.Z && (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Windows)) == 0 &&
                (Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
                    this.RichTextBox.Redo();
                }
                else {
                    this.RichTextBox.Undo();
                }
                e.Handled = true;
            }
        }

        private void OnSnippetsClick(object sender, RoutedEventArgs e) {
            // Each click opens a new non-modal window; a DataContext of another type passes null.
            var snippetsWindow = new JournalSnippets((this.DataContext as JournalEditorViewModel)?.JournalSnippetsViewModel);
            snippetsWindow.Show();
        }
    }
}
