/*
 * A WPF user control with two boolean dependency properties, SupportLevelLock and
 * UseHiddenVisibility, that a host can set or bind. Both are plain GetValue and SetValue wrappers,
 * and the constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using Seldavex.MvvmTools.Converters;

namespace Modules.AudBaseModule.Views
{
    public partial class LevelsView : UserControl
    {
        /// <summary>
        /// Both flags default to false.
        /// </summary>
        private static readonly DependencyProperty SupportLevelLockProperty =
            DependencyProperty.Register("SupportLevelLock", typeof(bool), typeof(LevelsView));
        /// <summary>
        /// When true, level items are hidden but keep their space; see LevelVisibilityConverter.
        /// </summary>
        private static readonly DependencyProperty UseHiddenVisibilityProperty =
            DependencyProperty.Register("UseHiddenVisibility", typeof(bool), typeof(LevelsView));

        public LevelsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This property is registered by a string literal rather than nameof, so renaming it also
        /// requires changing the string in the Register call.
        /// </summary>
        public bool SupportLevelLock
        {
            get { return (bool)GetValue(SupportLevelLockProperty); }
            set { SetValue(SupportLevelLockProperty, value); }
        }

        /// <summary>
        /// Both properties were registered without metadata, so this unboxes to false until it is
        /// set.
        /// </summary>
        public bool UseHiddenVisibility
        {
            get { return (bool)GetValue(UseHiddenVisibilityProperty); }
            set { SetValue(UseHiddenVisibilityProperty, value); }
        }
    }
}
