/*
 * Extends the WPF RichTextBox so that text spans written as "<!...!>" behave as single indivisible
 * fields. Selection changes, arrow keys, Delete, Backspace and a Shift+1 keystroke are
 * intercepted, and the caret or selection is snapped to an edge of a field, or a whole field is
 * removed. TextBefore and TextAfter read text around a pointer until a delimiter or about 25
 * characters is reached, and DetermineIndexEnd turns that text into a symbol offset. Shift state
 * is kept in m_isShiftDown by the key-down and key-up overrides, and SetCaretPosition uses it to
 * extend the selection instead of moving the caret. The document arrives through the
 * BindableDocument dependency property, text edits are reported through TextChangedCommand, and
 * string-named ribbon buttons are routed to the standard EditingCommands.
 */
using System;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Common.Print.Data;
using Seldavex.MvvmTools.Commands;

namespace Common.Print.Views.Standard
{
    public class RichTextboxWithDataFields : System.Windows.Controls.RichTextBox
    {
        #region EditingRibbon Commands

        /// <summary>
        /// Bound to ribbon buttons; its parameter is expected to be a command name string that
        /// EditingCommandsExecution matches against EditingCommands names.
        /// </summary>
        public Command EditingCommandButtonClick { get; private set; }

        #endregion
        
        /// <summary>
        /// Registered with PropertyChangedCallback, which is the only path by which a bound
        /// document reaches Document.
        /// </summary>
        public static readonly DependencyProperty BindableDocumentProperty = DependencyProperty.Register("BindableDocument",
            typeof(FlowDocument), typeof(RichTextboxWithDataFields), new PropertyMetadata(null, PropertyChangedCallback));
        
        /// <summary>
        /// Executed with a null parameter on every TextChanged event; CanExecute is not consulted.
        /// </summary>
        public static readonly DependencyProperty TextChangedCommandProperty = DependencyProperty.Register("TextChangedCommand",
            typeof(ICommand), typeof(RichTextboxWithDataFields), new PropertyMetadata(null));
        
        private readonly GenericManualCommand<string> m_insertTextCommand;
        /// <summary>
        /// True between a Shift key-down and its key-up as seen by the preview overrides;
        /// SetCaretPosition and the Shift+1 check read it.
        /// </summary>
        private bool m_isShiftDown;

        public RichTextboxWithDataFields()
        {
            SelectionChanged += OnSelectionChanged;
            TextChanged += OnTextChanged;
            m_insertTextCommand = new GenericManualCommand<string>(InsertText, null);
            EditingCommandButtonClick = new Command(EditingCommandsExecution);
        }

        public ICommand TextChangedCommand
        {
            get => (ICommand)GetValue(TextChangedCommandProperty);
            set => SetValue(TextChangedCommandProperty, value);
        }

        public FlowDocument BindableDocument
        {
            get => (FlowDocument)GetValue(BindableDocumentProperty);
            set => SetValue(BindableDocumentProperty, value);
        }

        public GenericManualCommand<string> InsertTextCommand => m_insertTextCommand;

        private void InsertText(string text)
        {
            CaretPosition.InsertTextInRun(text);
        }


        private void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs textChangedEventArgs)
        {
            TextChangedCommand?.Execute(null);
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            RichTextboxWithDataFields richTextboxWithDataFields = dependencyObject as RichTextboxWithDataFields;
            if (richTextboxWithDataFields == null)
                return;
            
            // Document is set to the DocClone result rather than the bound instance, and edits
            // made in the control are not written back to BindableDocument by this class.
            var docClone = ((FlowDocument)dependencyPropertyChangedEventArgs.NewValue).DocClone();
            richTextboxWithDataFields.Document = docClone;
        }
        
        /// <summary>
        /// Keeps selections and the caret from ending inside a "&lt;!...!&gt;" field. A non-empty
        /// selection is grown or trimmed at whichever end the caret is on; an empty one, a bare
        /// caret, is moved out of any field it lands in.
        /// </summary>
        private void OnSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            if (Selection.Text != "")
            {
                // Caret at the selection end means the user is extending forward, so only the end
                // is adjusted and Selection.Start is kept.
                if (Selection.End.CompareTo(CaretPosition) == 0)
                {
                    // The end sits between "<" and "!", so it is pulled back one position to leave
                    // the opening delimiter out.
                    if (Selection.Text.EndsWith("<") && TextAfter(1).StartsWith("!"))
                    {
                        Selection.Select(Selection.Start, CaretPosition.GetPositionAtOffset(-1));
                        return;
                    }
                    // The end sits between "!" and ">", so it is pushed forward one position to
                    // include the closing delimiter.
                    if (Selection.Text.EndsWith("!") && TextAfter(1).StartsWith(">"))
                    {
                        Selection.Select(Selection.Start, CaretPosition.GetPositionAtOffset(1));
                        return;
                    }
                    // Openers are counted as segments after a '<' that begin with "!", closers as
                    // segments before a '>' that end with "!". For a selection "x <!Na", splitting
                    // on '<' gives "x " and "!Na" (one opener) while splitting on '>' gives only
                    // "x <!Na" (no closer), so the counts differ and the end is extended to the
                    // field's "!>".
                    int starStart = Selection.Text.Split('<').Count(n => n.StartsWith("!"));
                    int starEnd = Selection.Text.Split('>').Count(n => n.EndsWith("!"));
                    // Equal counts are taken to mean only whole fields are selected, and the
                    // selection is left as it is.
                    if (starStart == starEnd)
                        return;
                    // DetermineIndexEnd(Forward) is the offset from the caret to just past the
                    // next "!>".
                    Selection.Select(Selection.Start, CaretPosition.GetPositionAtOffset(DetermineIndexEnd(LogicalDirection.Forward)));
                    return;
                }
                else
                {
                    // Caret at the selection start: the user is extending backward. A leading "!"
                    // preceded by "<", or a leading ">" preceded by "!", is dropped by moving the
                    // start one position forward with the old end as anchor.
                    if (Selection.Text.StartsWith("!") && TextBefore(1).EndsWith("<"))
                    {
                        Selection.Select(Selection.End, CaretPosition.GetPositionAtOffset(1));
                        return;
                    }
                    if (Selection.Text.StartsWith(">") && TextBefore(1).EndsWith("!"))
                    {
                        Selection.Select(Selection.End, CaretPosition.GetPositionAtOffset(1));
                        return;
                    }
                    // Same balance check as the forward case; when unbalanced, the start is moved
                    // back to the "<!" found before the caret, DetermineIndexEnd(Backward) being a
                    // negative offset.
                    int starStart = Selection.Text.Split('<').Count(n => n.StartsWith("!"));
                    int starEnd = Selection.Text.Split('>').Count(n => n.EndsWith("!"));
                    if (starStart == starEnd)
                        return;
                    Selection.Select(Selection.End, CaretPosition.GetPositionAtOffset(DetermineIndexEnd(LogicalDirection.Backward)));
                    return;
                }
            }
            else
            {
                // Bare caret: gather text behind it until a "<!" is seen or at least 25 characters
                // are read.
                string textBefore = TextBefore(25, "<!");
                // A caret between "<" and "!" is moved back one position to sit before the field.
                if (textBefore.EndsWith("<") && TextAfter(1).StartsWith("!"))
                {
                    SetCaretPosition(CaretPosition.GetPositionAtOffset(-1), LogicalDirection.Backward);
                }
                // If the last "<!" behind the caret comes after the last "!>", the caret is inside
                // a field and moves to the nearer end. With "<!Name!>" and the caret after
                // "<!Nam", the backward offset is -5 and the forward one is 3 ("e!>" gives 1 + 2),
                // so the caret moves forward; after "<!Na" both are 4 and the tie goes backward.
                if (textBefore.LastIndexOf("<!") > textBefore.LastIndexOf("!>"))
                {
                    int starFromEnd = DetermineIndexEnd(LogicalDirection.Backward);
                    int starToEnd = DetermineIndexEnd(LogicalDirection.Forward);
                    if(Math.Abs(starFromEnd) > starToEnd)
                        SetCaretPosition(CaretPosition.GetPositionAtOffset(starToEnd), LogicalDirection.Forward);
                    else
                        SetCaretPosition(CaretPosition.GetPositionAtOffset(starFromEnd), LogicalDirection.Backward);
                }
            }
        }

        /// <summary>
        /// Runs before the base RichTextBox key handling; each branch that sets e.Handled returns
        /// without calling base, so the default one-character move or delete does not also happen.
        /// Keys that match no field rule fall through to base.OnPreviewKeyDown.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Shift state is recorded here and cleared in OnPreviewKeyUp.
                case Key.LeftShift:
                case Key.RightShift:
                    m_isShiftDown = true;
                    break;
                // A field starting right at the caret is jumped over in one step; the run-length
                // check limits this to a caret that has text ahead in the same run.
                case Key.Right:
                    if (CaretPosition.GetTextRunLength(LogicalDirection.Forward) > 0 && TextAfter(2).StartsWith("<!"))
                    {
                        SetCaretPosition(CaretPosition.GetPositionAtOffset(DetermineIndexEnd(LogicalDirection.Forward)), LogicalDirection.Forward);
                        e.Handled = true;
                        return;
                    }
                    break;
                // Mirror of Right: a field ending right before the caret is skipped back to its
                // "<!".
                case Key.Left:
                    if (CaretPosition.GetTextRunLength(LogicalDirection.Backward) > 0 && TextBefore(2).EndsWith("!>"))
                    {
                        SetCaretPosition(CaretPosition.GetPositionAtOffset(DetermineIndexEnd(LogicalDirection.Backward)), LogicalDirection.Backward);
                        e.Handled = true;
                        return;
                    }
                    break;
                // Any selection is cleared directly. Otherwise a field that begins at the caret is
                // removed whole, from the caret to just past its "!>".
                case Key.Delete:
                    if (!string.IsNullOrEmpty(Selection.Text))
                    {
                        Selection.Text = "";
                        e.Handled = true;
                        return;
                    }
                    if (CaretPosition.GetTextRunLength(LogicalDirection.Forward) > 0 && TextAfter(2).StartsWith("<!"))
                    {
                        var endPosition = CaretPosition.GetPositionAtOffset(DetermineIndexEnd(LogicalDirection.Forward));
                        var textRange = new TextRange(CaretPosition, endPosition);
                        textRange.Text = "";
                        e.Handled = true;
                        return;
                    }
                    break;
                // Mirror of Delete: with no selection, a field ending at the caret is removed from
                // its "<!" up to the caret.
                case Key.Back:
                    if (!string.IsNullOrEmpty(Selection.Text))
                    {
                        Selection.Text = "";
                        e.Handled = true;
                        return;
                    }
                    if (CaretPosition.GetTextRunLength(LogicalDirection.Backward) > 0 && TextBefore(2).EndsWith("!>"))
                    {
                        var startPosition = CaretPosition.GetPositionAtOffset(DetermineIndexEnd(LogicalDirection.Backward));
                        var textRange = new TextRange(startPosition, CaretPosition);
                        textRange.Text = "";
                        e.Handled = true;
                        return;
                    }
                    break;
                // With Shift held this key types "!" on layouts such as US; blocking it next to
                // '<' or '>' keeps the user from forming a new "<!" or "!>" delimiter by typing.
                case Key.D1:
                    if (m_isShiftDown)
                        if (TextAfter(1).StartsWith(">") || TextBefore(1).EndsWith("<"))
                        {
                            e.Handled = true;
                            return;
                        }
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// A null target, as GetPositionAtOffset returns when the offset runs past the document,
        /// leaves everything unchanged. With Shift held, a forward move keeps Selection.Start and
        /// moves the end, and a backward move keeps Selection.End and moves the start; otherwise
        /// the caret is simply moved.
        /// </summary>
        private void SetCaretPosition(TextPointer newPosition, LogicalDirection logicalDirection)
        {
            if (newPosition == null)
                return;
            if (m_isShiftDown)
            {
                if (logicalDirection == LogicalDirection.Forward)
                    Selection.Select(Selection.Start, newPosition);
                else
                    Selection.Select(newPosition, Selection.End);
            }
            else
                CaretPosition = newPosition;
        }

        /// <summary>
        /// Clears the Shift flag when either Shift key is released.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.LeftShift:
                case Key.RightShift:
                    m_isShiftDown = false;
                    break;
            }
        }


        /// <summary>
        /// Returns a symbol offset from start, the caret when null, to the edge of a field.
        /// Forward: text ahead is read until it holds "!&gt;", and the result is its index plus 2,
        /// so "ab!&gt; x" gives 4, just past "&gt;". Backward: text behind is read until it holds
        /// "&lt;!", and the result is that index minus the text length, so "x &lt;!ab" (length 6,
        /// index 2) gives -4, landing before "&lt;". If no delimiter turns up, forward yields 1 and
        /// backward yields -1 minus the length read.
        /// </summary>
        private int DetermineIndexEnd(LogicalDirection logicalDirection, TextPointer start = null)
        {
            if (logicalDirection == LogicalDirection.Forward)
            {
                string text = TextAfter(25, "!>", start);
                return text.IndexOf("!>") + 2;
            }
            else
            {
                string text = TextBefore(25, "<!", start);
                return text.LastIndexOf("<!") - text.Length;
            }
        }

        /// <summary>
        /// Walks backward one context position at a time, prepending each run's text, so the string
        /// ends at the pointer and LastIndexOf minus Length gives a negative offset. The loop stops
        /// when the pointer becomes null, once at least length characters are gathered, or once tag
        /// appears; since whole runs are added, the result can be longer than length.
        /// </summary>
        private string TextBefore(int length, string tag = null, TextPointer start = null)
        {
            string textBefore = "";
            if (start == null)
                start = CaretPosition;
            while(start != null && textBefore.Length < length && (tag == null || !textBefore.Contains(tag)))
            {
                textBefore = start.GetTextInRun(LogicalDirection.Backward) + textBefore;
                start = start.GetNextContextPosition(LogicalDirection.Backward);
            }
            return textBefore;
        }

        /// <summary>
        /// Mirror of TextBefore that appends text ahead of the pointer. DetermineIndexEnd relies on
        /// this string starting exactly at the pointer, so that index 0 is offset 0.
        /// </summary>
        private string TextAfter(int length, string tag = null, TextPointer start = null)
        {
            string textAfter = "";
            if (start == null)
                start = CaretPosition;
            while (start != null && textAfter.Length < length  && (tag == null || !textAfter.Contains(tag)))
            {
                // As in TextBefore, whole runs are appended, so the text may run past length or
                // past the tag.
                textAfter += start.GetTextInRun(LogicalDirection.Forward);
                start = start.GetNextContextPosition(LogicalDirection.Forward);
            }
            return textAfter;
        }

        /// <summary>
        /// Maps a command name to the EditingCommands routed command of the same name, executed
        /// with this control as target. A non-string or unknown parameter matches no case and does
        /// nothing. A few cases pass 20 as the parameter and the rest pass null.
        /// </summary>
        private void EditingCommandsExecution(object command)
        {
            switch (command as string)
            {
                #region EditingRibbon Commands (AlignCenter - SelectToDocumentStart)

                case "AlignCenter":
                    EditingCommands.AlignCenter.Execute(20, this);
                    break;
                case "AlignJustify":
                    EditingCommands.AlignJustify.Execute(null, this);
                    break;
                case "AlignRight":
                    EditingCommands.AlignRight.Execute(20, this);
                    break;
                case "AlignLeft":
                    EditingCommands.AlignLeft.Execute(20, this);
                    break;
                case "MoveUpByLine":
                    EditingCommands.MoveUpByLine.Execute(null, this);
                    break;
                case "MoveDownByLine":
                    EditingCommands.MoveDownByLine.Execute(null, this);
                    break;
                case "MoveToLineEnd":
                    EditingCommands.MoveToLineEnd.Execute(null, this);
                    break;
                case "MoveToLineStart":
                    EditingCommands.MoveToLineStart.Execute(null, this);
                    break;
                case "MoveLeftByCharacter":
                    EditingCommands.MoveLeftByCharacter.Execute(null, this);
                    break;
                case "MoveRightByCharacter":
                    EditingCommands.MoveRightByCharacter.Execute(null, this);
                    break;
                case "MoveLeftByWord":
                    EditingCommands.MoveLeftByWord.Execute(null, this);
                    break;
                case "MoveRightByWord":
                    EditingCommands.MoveRightByWord.Execute(null, this);
                    break;
                case "MoveUpByParagraph":
                    EditingCommands.MoveUpByParagraph.Execute(null, this);
                    break;
                case "MoveDownByParagraph":
                    EditingCommands.MoveDownByParagraph.Execute(null, this);
                    break;
                case "MoveUpByPage":
                    EditingCommands.MoveUpByPage.Execute(null, this);
                    break;
                case "MoveDownByPage":
                    EditingCommands.MoveDownByPage.Execute(null, this);
                    break;
                case "MoveToDocumentEnd":
                    EditingCommands.MoveToDocumentEnd.Execute(null, this);
                    break;
                case "MoveToDocumentStart":
                    EditingCommands.MoveToDocumentStart.Execute(null, this);
                    break;
                case "Delete":
                    EditingCommands.Delete.Execute(null, this);
                    break;
                case "DeleteNextWord":
                    EditingCommands.DeleteNextWord.Execute(null, this);
                    break;
                case "DeletePreviousWord":
                    EditingCommands.DeletePreviousWord.Execute(null, this);
                    break;
                case "CorrectSpellingError":
                    EditingCommands.CorrectSpellingError.Execute(null, this);
                    break;
                case "IgnoreSpellingError":
                    EditingCommands.IgnoreSpellingError.Execute(null, this);
                    break;
                case "ToggleInsert":
                    EditingCommands.ToggleInsert.Execute(null, this);
                    break;
                case "Backspace":
                    EditingCommands.Backspace.Execute(null, this);
                    break;
                case "EnterLineBreak":
                    EditingCommands.EnterLineBreak.Execute(null, this);
                    break;
                case "EnterParagraphBreak":
                    EditingCommands.EnterParagraphBreak.Execute(null, this);
                    break;
                case "TabBackward":
                    EditingCommands.TabBackward.Execute(null, this);
                    break;
                case "TabForward":
                    EditingCommands.TabForward.Execute(null, this);
                    break;
                case "IncreaseIndentation":
                    EditingCommands.IncreaseIndentation.Execute(null, this);
                    break;
                case "DecreaseIndentation":
                    EditingCommands.DecreaseIndentation.Execute(null, this);
                    break;
                case "ToggleBullets":
                    EditingCommands.ToggleBullets.Execute(20, this);
                    break;
                case "ToggleNumbering":
                    EditingCommands.ToggleNumbering.Execute(20, this);
                    break;
                case "IncreaseFontSize":
                    EditingCommands.IncreaseFontSize.Execute(20, this);
                    break;
                case "DecreaseFontSize":
                    EditingCommands.DecreaseFontSize.Execute(20, this);
                    break;
                case "ToggleBold":
                    EditingCommands.ToggleBold.Execute(null, this);
                    break;
                case "ToggleItalic":
                    EditingCommands.ToggleItalic.Execute(null, this);
                    break;
                case "ToggleSubscript":
                    EditingCommands.ToggleSubscript.Execute(null, this);
                    break;
                case "ToggleSuperscript":
                    EditingCommands.ToggleSuperscript.Execute(null, this);
                    break;
                case "ToggleUnderline":
                    EditingCommands.ToggleUnderline.Execute(null, this);
                    break;
                case "SelectUpByLine":
                    EditingCommands.SelectUpByLine.Execute(null, this);
                    break;
                case "SelectDownByLine":
                    EditingCommands.SelectDownByLine.Execute(null, this);
                    break;
                case "SelectToLineEnd":
                    EditingCommands.SelectToLineEnd.Execute(null, this);
                    break;
                case "SelectToLineStart":
                    EditingCommands.SelectToLineStart.Execute(null, this);
                    break;
                case "SelectLeftByCharacter":
                    EditingCommands.SelectLeftByCharacter.Execute(null, this);
                    break;
                case "SelectRightByCharacter":
                    EditingCommands.SelectRightByCharacter.Execute(null, this);
                    break;
                case "SelectLeftByWord":
                    EditingCommands.SelectLeftByWord.Execute(null, this);
                    break;
                case "SelectRightByWord":
                    EditingCommands.SelectRightByWord.Execute(null, this);
                    break;
                case "SelectUpByParagraph":
                    EditingCommands.SelectUpByParagraph.Execute(null, this);
                    break;
                case "SelectDownByParagraph":
                    EditingCommands.SelectDownByParagraph.Execute(null, this);
                    break;
                case "SelectUpByPage":
                    EditingCommands.SelectUpByPage.Execute(null, this);
                    break;
                case "SelectDownByPage":
                    EditingCommands.SelectDownByPage.Execute(null, this);
                    break;
                case "SelectToDocumentEnd":
                    EditingCommands.SelectToDocumentEnd.Execute(null, this);
                    break;
                case "SelectToDocumentStart":
                    EditingCommands.SelectToDocumentStart.Execute(null, this);
                    break;


                #endregion
            }
        }
    }
}
