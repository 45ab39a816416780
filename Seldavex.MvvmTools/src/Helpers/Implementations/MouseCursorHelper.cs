/*
 * Provides one shared Cursor value through Instance as a dependency property, so bindings can
 * follow it and code can change it. It starts as the arrow cursor.
 */
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Gestisce il cursore mouse.
    /// </summary>
    public class MouseCursorHelper : DependencyObject
    {
        #region [====== Singleton ======]

        /// <summary>
        /// The static constructor creates it. The public setter lets it be replaced, and holders of
        /// the old reference then keep the old value.
        /// </summary>
        public static MouseCursorHelper Instance { get; set; }

        static MouseCursorHelper()
        {
            CursorProperty = DependencyProperty.Register(nameof(Cursor), typeof(Cursor), typeof(MouseCursorHelper), new UIPropertyMetadata(Cursors.Arrow));

            if (Instance == null)
            {
                Instance = new MouseCursorHelper();
            }
            
        }

        #endregion
        #region [====== Public Properties ======]

        public Cursor Cursor
        {
            get => (Cursor)GetValue(CursorProperty);

            set => SetValue(CursorProperty, value);
        }

        #endregion
        #region [====== Dependency Properties ======]

        private static readonly DependencyProperty CursorProperty;

        #endregion
    }
}
