using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Common.Print.Views.Structure
{
    /// <summary>
    /// Interaction logic for TextFormattingPopup.xaml
    /// </summary>
    public partial class TextFormattingPopup : Popup
    {
        #region Dependency Properties

        /// <summary>
        /// Typed as object so any host can be bound; macros are inserted only when the value is a
        /// RichTextBox.
        /// </summary>
        public static readonly DependencyProperty TextBoxProperty = DependencyProperty.Register(
            nameof(TextBox), typeof(object), typeof(TextFormattingPopup));
        public object TextBox
        {
            get { return GetValue(TextBoxProperty); }
            set { SetValue(TextBoxProperty, value); }
        }

        #endregion Dependency Properties

        public TextFormattingPopup()
            : base()
        {
            InitializeComponent();
        }

        #region Overrides

        /// <summary>
        /// We are a child of the page but we need to make sure that our LayoutTransform is the
        /// page's LayoutTransform's inverse to make sure we appear like we are rendering a page
        /// at 100 zoom - even if the page is smaller or larger.
        /// </summary>
        private void SetLayoutTransform()
        {
            // A disabled popup keeps its current transform.
            if (!IsEnabled) return;

            // Returns null when no page control is an ancestor, for example before the popup is in
            // the visual tree.
            PrintPageLayoutControl pagecontrol = FindParent<PrintPageLayoutControl>(this);

            if (pagecontrol == null) return;

            // With the page scaled by 1.5, the inverse scales by about 0.667, so popup content
            // stays at its unzoomed size.
            LayoutTransform = (Transform)pagecontrol.LayoutTransform.Inverse;
        }

        /// <summary>
        /// Search the visual tree up until we find a control of the type T.
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
            {
                return parent;
            }
            else
            {
                // Recurse up the visual tree:
                return FindParent<T>(parentObject);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The transform is recomputed each time the popup opens, so it follows any zoom change
            // made while it was closed.
            if (e.Property.Name == nameof(IsOpen) && (bool)e.NewValue)
            {
                SetLayoutTransform();
            }
            base.OnPropertyChanged(e);
        }

        #endregion Overrides

        /// <summary>
        /// Write-only in effect: reading always yields null, so the list selection never binds back
        /// to a value.
        /// </summary>
        public object SelectedMacro {
            get => null;
            set
            {
                KeyValuePair<string, string> tag;
                if (value is KeyValuePair<string, string>)
                {
                    tag = (KeyValuePair<string, string>)value;
                }
                else
                {
                    // Anything other than a string pair, including null from UnselectAll, is
                    // ignored.
                    return;
                }
                {
                    if (TextBox is RichTextBox rtb)
                    {
                        // The change block groups the insertion into one change for the text box.
                        using (rtb.DeclareChangeBlock())
                        {
                            TextPointer tp = rtb.Selection.Start;
                            // The macro key is inserted as a new run at the start of the current
                            // selection; selected text is not replaced.
                            new Run(tag.Key, tp);
                        }
                    }
                    // Clearing the selection lets the same macro be picked again and re-fires this
                    // setter with null.
                    MacroListView.UnselectAll();
                }
            }
        }
    }
}
