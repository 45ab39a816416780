/*
 * A WPF user control that holds five boolean flags as dependency properties, so a host can set or
 * bind them and the control's markup can read them. Each public property is only a typed wrapper
 * over GetValue and SetValue on its registered field. No code here reacts when a flag changes. The
 * constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudBaseModule.Views {
    public partial class LevelsAndFrequencyView : UserControl {
        #region Static Fields

        /// <summary>
        /// Each Support flag defaults to false, so features stay off until the host turns them on.
        /// </summary>
        private static readonly DependencyProperty SupportLevelLockProperty =
            DependencyProperty.Register(
                nameof(SupportLevelLock),
                typeof(bool),
                typeof(LevelsAndFrequencyView));

        /// <summary>
        /// Enables the frequency part of the view when true.
        /// </summary>
        private static readonly DependencyProperty SupportFrequencyProperty =
            DependencyProperty.Register(
                nameof(SupportFrequency),
                typeof(bool),
                typeof(LevelsAndFrequencyView));

        /// <summary>
        /// Enables the silent-keys setting when true.
        /// </summary>
        private static readonly DependencyProperty SupportSilentKeysProperty =
            DependencyProperty.Register(
                nameof(SupportSilentKeys),
                typeof(bool),
                typeof(LevelsAndFrequencyView));

        /// <summary>
        /// Enables the single-level setting when true.
        /// </summary>
        private static readonly DependencyProperty SupportSingleLevelProperty =
            DependencyProperty.Register(
                nameof(SupportSingleLevel),
                typeof(bool),
                typeof(LevelsAndFrequencyView));

        /// <summary>
        /// Enables the level options when true.
        /// </summary>
        private static readonly DependencyProperty SupportLevelOptionsProperty =
            DependencyProperty.Register(
                nameof(SupportLevelOptions),
                typeof(bool),
                typeof(LevelsAndFrequencyView));

        #endregion Static Fields

        #region Constructors

        /// <summary>
        /// InitializeComponent builds the child elements declared in the XAML half of this partial
        /// class, so any code that touches those elements must run after it.
        /// </summary>
        public LevelsAndFrequencyView() {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The getter casts the stored object straight to bool. The property was registered as bool
        /// with a default of false, so the value is never null and the cast cannot fail.
        /// </summary>
        public bool SupportLevelLock {
            get { return (bool)GetValue(SupportLevelLockProperty); }
            // XAML attributes, styles and bindings call SetValue on the dependency property
            // directly, so logic placed in this setter would be skipped for them.
            set { SetValue(SupportLevelLockProperty, value); }
        }

        /// <summary>
        /// Same wrapper pattern as SupportLevelLock. It stays false until a host sets or binds it
        /// to true.
        /// </summary>
        public bool SupportFrequency {
            get { return (bool)GetValue(SupportFrequencyProperty); }
            set { SetValue(SupportFrequencyProperty, value); }
        }

        public bool SupportSilentKeys {
            get { return (bool)GetValue(SupportSilentKeysProperty); }
            set { SetValue(SupportSilentKeysProperty, value); }
        }

        public bool SupportSingleLevel {
            get { return (bool)GetValue(SupportSingleLevelProperty); }
            set { SetValue(SupportSingleLevelProperty, value); }
        }

        public bool SupportLevelOptions {
            get { return (bool)GetValue(SupportLevelOptionsProperty); }
            set { SetValue(SupportLevelOptionsProperty, value); }
        }

        #endregion Properties
    }
}
