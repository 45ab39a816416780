using Seldavex.MvvmTools.Helpers.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// Lets a FlowDocument be set from a binding, and reports text edits to the view model's
    /// TextChanged.
    /// </summary>
    public class BindableRichTextBox : RichTextBox
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IBindableRichTextBoxViewModel), typeof(BindableRichTextBox),
                new PropertyMetadata(null, OnViewModelChangedCallback));

        public static readonly DependencyProperty BindableDocumentProperty =
            DependencyProperty.Register("BindableDocument", typeof(FlowDocument), typeof(BindableRichTextBox),
                new PropertyMetadata(null, OnBindableDocumentChangedCallback));

        private static void OnBindableDocumentChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The callbacks are static and shared, so the sender is checked before use; anything
            // that is not a RichTextBox is ignored.
            if (!(dependencyObject is RichTextBox richTextBox))
                return;

            var newDocument = args.NewValue as FlowDocument;

            //we run this on the dispatcher, because it may be, that the window with this control is not yet fully created when we set the document
            if (richTextBox.Dispatcher != Application.Current.Dispatcher)
                richTextBox.Dispatcher.Invoke(() => { SetDocument(richTextBox, newDocument); });
            else
                SetDocument(richTextBox, newDocument);
        }

        public FlowDocument BindableDocument
        {
            get { return (FlowDocument)this.GetValue(BindableDocumentProperty); }
            set { this.SetValue(BindableDocumentProperty, value); }
        }

        public static readonly DependencyProperty BindableDocumentPrintProperty =
            DependencyProperty.Register("BindableDocumentPrint", typeof(FlowDocument), typeof(BindableRichTextBox),
                new PropertyMetadata(null, OnBindableDocumentPrintChangedCallback));

        /// <summary>
        /// The print document goes through the same SetDocument as BindableDocument, so setting it
        /// replaces the displayed document too.
        /// </summary>
        private static void OnBindableDocumentPrintChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is RichTextBox richTextBox))
                return;

            var newDocument = args.NewValue as FlowDocument;

            //we run this on the dispatcher, because it may be, that the window with this control is not yet fully created when we set the document
            if (richTextBox.Dispatcher != Application.Current.Dispatcher)
                richTextBox.Dispatcher.Invoke(() => { SetDocument(richTextBox, newDocument); });
            else
                SetDocument(richTextBox, newDocument);
        }

        public FlowDocument BindableDocumentPrint
        {
            get { return (FlowDocument)this.GetValue(BindableDocumentPrintProperty); }
            set { this.SetValue(BindableDocumentPrintProperty, value); }
        }

        private static void OnViewModelChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs agrs)
        {
            if (!(dependencyObject is RichTextBox richTextBox))
                return;

            FlowDocument newDocument = null;
            // A null or non-matching view model leaves newDocument null, which makes SetDocument
            // install an empty document.
            if (agrs.NewValue is IBindableRichTextBoxViewModel model)
            {
                newDocument = model.Document;
            }

            //we run this on the dispatcher, because it may be, that the window with this control is not yet fully created when we set the document
            if (richTextBox.Dispatcher != Application.Current.Dispatcher)
                richTextBox.Dispatcher.Invoke(() => { SetDocument(richTextBox, newDocument); });
            else
                SetDocument(richTextBox, newDocument);
        }

        /// <summary>
        /// Each document remembers its owning box in Tag. A FlowDocument can belong to only one
        /// RichTextBox at a time, so a document still held by another box must be released there
        /// before it is assigned here.
        /// </summary>
        private static void SetDocument(RichTextBox richTextBox, FlowDocument document)
        {
            if (document != null)
            {
                //if the old document was assigned to another rich text box, we need to create a new
                //one so the old one doesn't break.
                if (document.Tag is RichTextBox oldTextBox && oldTextBox != richTextBox)
                {
                    // The previous owner gets a fresh empty document so that it no longer holds
                    // the one being moved.
                    oldTextBox.Document = new FlowDocument()
                    {
                        Tag = richTextBox
                    };
                    document.Tag = null;
                }

                richTextBox.Document = document;
                // Tag is set after assignment so the next move can find and release this box.
                document.Tag = richTextBox;
            }
            else
            {
                // A null document is never assigned directly; the box always ends up with an empty
                // document tagged as its own.
                richTextBox.Document = new FlowDocument()
                {
                    Tag = richTextBox
                };
            }
        }

        public IBindableRichTextBoxViewModel ViewModel
        {
            get { return (IBindableRichTextBoxViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public BindableRichTextBox()
        {
            TextChanged += OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs args)
        {
            // Events without any recorded change are dropped, so the view model is notified only
            // for real edits. No view model means nothing is notified.
            if (args.Changes.Count == 0) return;
            ViewModel?.TextChanged();
        }
    }
}
