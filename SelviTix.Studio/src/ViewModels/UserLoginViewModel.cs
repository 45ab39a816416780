/*
 * Drives one dialog that serves several user-related modes: logging in, switching user, elevating,
 * creating or editing a user, and setting the levels used in NoahUser mode. InitMode derives the
 * buttons, prefilled name, access-level choices and title from the current mode, and runs again
 * whenever Mode changes. The view supplies access to its two password boxes through the
 * GetPassword and GetPassword2 delegates and the reset events, and IsOkEnabled reads those
 * passwords each time it is queried. Confirming routes through Close to OnOK, which calls the
 * access manager for the current mode and hides the dialog on success.
 */
using System;
using System.Linq;
using System.Windows;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.ViewModels
{
    public class UserLoginViewModel : BaseDialogViewModel, IPasswordConsumer, IPasswordConsumer2
    {
        private readonly IAccessManager        m_accessManager;
        private string                         m_userName;
        private readonly IObservableCollection<string> m_userStrings;
        private LoginViewMode                  m_mode;
        private bool                           m_loggedIn;
        private IUser                          m_user;
        /// <summary>
        /// Sentinel placed in both password boxes when editing a user; while the first box still
        /// equals it, OnOK keeps the stored password instead of setting a new one.
        /// </summary>
        private const string                   DefaultEmptyPassword = "$$$$$$$$$$$$$$$$";
        /// <summary>
        /// Choices for the highest and default access levels. The default list is a filtered view
        /// holding only levels at or below the selected highest level, and both are null in modes
        /// without access-level editing.
        /// </summary>
        private IObservableCollection<AccessLevel> m_highestAccessLevels;
        private FilteredObservableCollection<AccessLevel> m_defaultAccessLevels;
        private AccessLevel                    m_highestAccessLevel;
        private AccessLevel                    m_defaultAccessLevel;
        private bool                           m_isUserHidden;

        public UserLoginViewModel(LoginViewMode mode, IAccessManager accessManager, IUser user = null)
        {
            m_mode          = mode;
            m_accessManager = accessManager;
            m_user          = user;

            m_buttonAlignment = HorizontalAlignment.Right;

            // Hidden users are left out of the name list, which is a live projection of the
            // visible users onto their names.
            var users = new FilteredObservableCollection<IUser>(m_accessManager.Users, u => !u.Hidden);
            m_userStrings = new ConverterObservableCollection<IUser, string>(users, u => u.Name, false);

            // Preselects the last user's name only if that user is still visible; otherwise it
            // falls back to the first visible name, or null when there is none.
            if (m_accessManager.LastUser != null)
                m_userName = users.FirstOrDefault(u => u.Guid == m_accessManager.LastUser.Guid)?.Name;

            if (m_userName == null)
                m_userName = m_userStrings.FirstOrDefault();

            m_canClose = CanCloseHandler;

            InitMode();
        }

        public UserLoginViewModel(IAccessManager accessManager) : this(LoginViewMode.Login, accessManager)
        {
        }

        /// <summary>
        /// Clears the buttons and rebuilds state for m_mode in three passes: the main button type
        /// and prefilled name, the starting access levels, and the level collections. SwitchUser
        /// and EditUser read User, which falls back to the access manager's current user.
        /// </summary>
        private void InitMode()
        {
            m_buttons.Clear();

            ButtonType button;

            switch (m_mode)
            {
                case LoginViewMode.Login:
                    button   = ButtonType.Login;
                    break;
                case LoginViewMode.SwitchUser:
                    button   = ButtonType.Login;
                    UserName = User.Name;
                    break;
                case LoginViewMode.NewUser:
                    button   = ButtonType.OK;
                    UserName = "";
                    break;
                case LoginViewMode.EditUser:
                    UserName = User.Name;
                    button   = ButtonType.Save;
                    break;
                case LoginViewMode.NoahUser:
                    UserName = Resources.User_DefaultNoahUser;
                    button   = ButtonType.Save;
                    break;
                default:
                    button   = ButtonType.Login;
                    break;
            }

            // Login, SwitchUser and Elevate leave the stored access levels as they are.
            switch (m_mode)
            {
                case LoginViewMode.NewUser:
                    m_highestAccessLevel = m_accessManager.HighestAccessLevel;
                    m_defaultAccessLevel = m_accessManager.CurrentAccessLevel;
                    break;
                case LoginViewMode.NoahUser:
                    m_highestAccessLevel = AccessManager.AccessSettings.HighestNoahAccessLevel;
                    m_defaultAccessLevel = AccessManager.AccessSettings.DefaultNoahAccessLevel;
                    break;
                case LoginViewMode.EditUser:
                    m_highestAccessLevel = User.HighestAccessLevel;
                    m_defaultAccessLevel = User.DefaultAccessLevel;
                    IsUserHidden         = User.Hidden;
                    break;
            }
            
            switch (m_mode)
            {
                case LoginViewMode.NewUser:
                case LoginViewMode.EditUser:
                case LoginViewMode.NoahUser:
                    m_highestAccessLevels = new ObservableCollection<AccessLevel>(m_accessManager.AvailableAccessLevels);
                    // The filter lambda reads m_highestAccessLevel each time it is evaluated,
                    // which is why the HighestAccessLevel setter calls Update on this collection
                    // after a change.
                    m_defaultAccessLevels = new FilteredObservableCollection<AccessLevel>(m_highestAccessLevels, l => l <= m_highestAccessLevel);
                    break;
                default:
                    m_highestAccessLevels = null;
                    m_defaultAccessLevels = null;
                    break;
            }

            // The main button is added first, and GetTitle relies on that for the default title.
            m_buttons.Add(new DialogButton(button, () => IsOkEnabled));

            if (m_mode == LoginViewMode.Login)
                m_buttons.Add(new DialogButton(ButtonType.Help, Resources.Help));
            else
                m_buttons.Add(new DialogButton(ButtonType.Cancel));

            Title = GetTitle();
        }

        /// <summary>
        /// Changing the mode rebuilds buttons, name and access levels through InitMode before
        /// notifying.
        /// </summary>
        public                        LoginViewMode Mode { get { return m_mode; } set { if (value == m_mode) return; m_mode = value; InitMode(); OnPropertyChanged(); } }

        private string GetTitle()
        {
            string title;

            switch (m_mode)
            {
                case LoginViewMode.SwitchUser:
                    title = Resources.SwitchTo;
                    break;
                case LoginViewMode.Elevate:
                    title = Resources.User_Elevate;
                    break;
                default:
                    // Looks up a localized string by reflection on EnumResources, using the fixed
                    // prefix plus the main button type; for NewUser the button is OK, so the
                    // property ending in OK is read. A missing property yields a null title, and
                    // underscores are removed from any text found.
                    title = (string)typeof(EnumResources).GetProperty("Seldavex_MvvmTools_Helpers_Interfaces_ButtonType_" + m_buttons[0].ButtonType)?.GetValue(this);
                    title = title?.Replace("_", "");
                    break;
            }

            return title;
        }

        /// <summary>
        /// Falls back to the access manager's current user when none was given. The setter copies
        /// the user's name and both access levels into the dialog fields, so the HighestAccessLevel
        /// adjustment rules run.
        /// </summary>
        public IUser         User      { get { return m_user ?? m_accessManager.CurrentUser; } set { if (m_user == value) return; m_user = value; OnPropertyChanged(); UserName = m_user.Name; HighestAccessLevel = m_user.HighestAccessLevel; DefaultAccessLevel = m_user.DefaultAccessLevel; } }
        /// <summary>
        /// Login, SwitchUser and Elevate need only a user name. NewUser and EditUser also need the
        /// two password boxes to match and the first to reach MinimumPasswordLength; with
        /// GetPassword unset the length comparison is null and fails. NoahUser is always enabled,
        /// and any other mode is disabled.
        /// </summary>
        public bool          IsOkEnabled { get
        {
            var isEnabled = false;

            switch (m_mode)
            {
                case LoginViewMode.Login:
                case LoginViewMode.SwitchUser:
                case LoginViewMode.Elevate:
                    isEnabled =   !string.IsNullOrEmpty(UserName);
                    break;
                case LoginViewMode.NewUser:
                case LoginViewMode.EditUser:
                    isEnabled = !string.IsNullOrEmpty(UserName);
                    isEnabled = isEnabled && GetPassword?.Invoke() == GetPassword2?.Invoke() && GetPassword?.Invoke().Length >= m_accessManager.AccessSettings.MinimumPasswordLength;
                    break;
                case LoginViewMode.NoahUser:
                    isEnabled = true;
                    break;
            }

            return isEnabled;
        } }
        public bool          IsLoggedIn => m_loggedIn;

        /// <summary>
        /// Confirming buttons go to OnOK, which hides the dialog only on success. Cancel and Help
        /// close through the base class, and any other button type, including the default Close, is
        /// ignored.
        /// </summary>
        public override void Close(ButtonType buttonType = ButtonType.Close)
        {
            switch (buttonType)
            {
                case ButtonType.Save:
                case ButtonType.OK:
                case ButtonType.Login:
                case ButtonType.Execute:
                    OnOK();
                    break;
                case ButtonType.Cancel:
                case ButtonType.Help:
                    base.Close(buttonType);
                    break;
            }
        }

        /// <summary>
        /// Places no restriction on closing for any button.
        /// </summary>
        private bool CanCloseHandler(ButtonType buttonType)
        {
            return true;
        }

        /// <summary>
        /// Hides the dialog without base.Close and marks IsLoggedIn, which is set on every
        /// successful OnOK path, not only after a login.
        /// </summary>
        private void Close()
        {
            m_loggedIn = true;
            IsShown    = false;
        }

        /// <summary>
        /// Performs the action of the current mode; failures show a message box and leave the
        /// dialog open.
        /// </summary>
        private void OnOK()
        {
            switch (m_mode)
            {
                case LoginViewMode.Login:
                case LoginViewMode.SwitchUser:
                    if (m_accessManager.ChangeUser(m_userName, GetPassword?.Invoke()))
                        Close();
                    else
                        SuiteProps.MessageBox(Resources.WrongPassword_String, Resources.Warning, MessageBoxButton.OK);
                    break;
                case LoginViewMode.Elevate:
                    if (m_accessManager.Elevate(m_userName, GetPassword?.Invoke()))
                        Close();
                    else
                        SuiteProps.MessageBox(Resources.WrongPassword_String, MessageBoxButton.OK);
                    break;
                case LoginViewMode.EditUser:
                    var user = User;

                    if (user == null)
                        return;
                    // Stops the current user from lowering their own highest level below both
                    // their stored level and the manager's highest level. This needs another
                    // visible user at the same stored level, and then an explicit OK on a warning.
                    // For example, an Administrator lowering themselves is refused unless another
                    // visible Administrator exists.
                    if (user == m_accessManager.CurrentUser && HighestAccessLevel < user.HighestAccessLevel && HighestAccessLevel < m_accessManager.HighestAccessLevel)
                    {
                        if (!m_accessManager.Users.Any(u => u != user && !u.Hidden && u.HighestAccessLevel == user.HighestAccessLevel))
                        {
                            SuiteProps.MessageBox(string.Format(Resources.User_CannotLowerAccessLevel, HighestAccessLevel), MessageBoxButton.OK);
                            return;
                        }
                        if (SuiteProps.MessageBox(Resources.User_DowngradingAccessLevel, MessageBoxButton.OK) != MessageBoxResult.OK)
                            return;
                    }

                    // Checked here as well as in IsOkEnabled, because OKCommand calls OnOK
                    // directly without going through the button state.
                    if (GetPassword?.Invoke() != GetPassword2?.Invoke())
                    {
                        SuiteProps.MessageBox(Resources.User_PasswordDontMatch, MessageBoxButton.OK);
                        return;
                    }

                    user.Name = UserName;
                    // A first box still holding the sentinel means the password was not edited, so
                    // the existing password stays.
                    if (GetPassword?.Invoke() != DefaultEmptyPassword)
                        User.SetPassword(GetPassword?.Invoke());
                    
                    user.HighestAccessLevel = HighestAccessLevel;
                    user.DefaultAccessLevel = DefaultAccessLevel;

                    // The hidden flag is applied only when the option is shown, which depends on
                    // the manager's access level.
                    if (ShowHidden)
                        user.Hidden = m_isUserHidden;

                    m_accessManager.ModifyUser(user);

                    Close();
                    break;
                case LoginViewMode.NewUser:
                    // Names must be unique, compared by exact string equality.
                    if (m_accessManager.Users.FirstOrDefault(n => n.Name == m_userName) != null)
                    {
                        SuiteProps.MessageBox(Resources.User_AlreadyExists, MessageBoxButton.OK);
                        return;
                    }

                    if (GetPassword?.Invoke() != GetPassword2.Invoke())
                    {
                        SuiteProps.MessageBox(Resources.User_PasswordDontMatch, MessageBoxButton.OK);
                        return;
                    }

                    // The final argument is true unless the hidden option is shown and checked.
                    m_accessManager.CreateUser(m_userName, null, GetPassword?.Invoke(), m_highestAccessLevel, m_defaultAccessLevel, !ShowHidden || !m_isUserHidden);
                    
                    Close();
                    break;
                case LoginViewMode.NoahUser:
                    // NoahUser mode only stores the chosen levels in the shared access settings.
                    AccessManager.AccessSettings.HighestNoahAccessLevel = HighestAccessLevel;
                    AccessManager.AccessSettings.DefaultNoahAccessLevel = DefaultAccessLevel;
                    Close();
                    break;
            }
        }

        public IAccessManager               AccessManager        { get { return m_accessManager; } }
        public string                       UserName             { get { return m_userName; } set { if (value == m_userName) return; m_userName = value; OnPropertyChanged(); Update(); } }
        public IObservableCollection<AccessLevel> HighestAccessLevels  { get { return m_highestAccessLevels; } set { if (value == m_highestAccessLevels) return; m_highestAccessLevels = value; OnPropertyChanged(); } }
        public FilteredObservableCollection<AccessLevel> DefaultAccessLevels  { get { return m_defaultAccessLevels; } }
        /// <summary>
        /// Keeps the default level consistent. If the default is above the new highest level it is
        /// lowered to that level; otherwise, if the new highest level is above the current access
        /// level, the default becomes the current access level. For example, with the default at
        /// the current level, raising the highest level above it resets the default to the current
        /// level. The filtered default list is then refreshed.
        /// </summary>
        public AccessLevel                  HighestAccessLevel   { get { return m_highestAccessLevel; } set { if (value == m_highestAccessLevel) return; m_highestAccessLevel = value; OnPropertyChanged(); if (DefaultAccessLevel > HighestAccessLevel) DefaultAccessLevel = HighestAccessLevel; else if (HighestAccessLevel > m_accessManager.CurrentAccessLevel) DefaultAccessLevel = m_accessManager.CurrentAccessLevel; m_defaultAccessLevels.Update(); } }
        public AccessLevel                  DefaultAccessLevel   { get { return m_defaultAccessLevel; } set { if (value == m_defaultAccessLevel) return; m_defaultAccessLevel = value; OnPropertyChanged(); } }
        public bool                         IsUserHidden         { get { return m_isUserHidden; } set { if (value == m_isUserHidden) return; m_isUserHidden = value; OnPropertyChanged(); } }

        /// <summary>
        /// Each read creates a new command. OKCommand calls OnOK directly, and CancelCommand only
        /// hides the dialog, without base.Close.
        /// </summary>
        public ManualCommand OKCommand     => new ManualCommand(OnOK);
        public ManualCommand CancelCommand { get { return new ManualCommand(() => { IsShown = false; }); } }

        public bool ShowEditBox          => m_mode == LoginViewMode.NewUser || m_mode == LoginViewMode.EditUser || m_mode == LoginViewMode.NoahUser;
        public bool CanEditName          => m_mode != LoginViewMode.NoahUser;
        public bool ShowPassword         => m_mode != LoginViewMode.NoahUser;
        public bool ShowPasswordRepeat   => m_mode == LoginViewMode.NewUser || m_mode == LoginViewMode.EditUser;
        public bool ShowAccessLevels     => m_mode == LoginViewMode.NewUser || m_mode == LoginViewMode.EditUser || m_mode == LoginViewMode.NoahUser;
        /// <summary>
        /// The hidden flag is editable only when creating or editing a user, and only while the
        /// access manager's highest level is at least Administrator.
        /// </summary>
        public bool ShowHidden           => (m_mode == LoginViewMode.NewUser || m_mode == LoginViewMode.EditUser) && AccessManager.HighestAccessLevel >= AccessLevel.Administrator;

        /// <summary>
        /// Focus goes to the name box when it is shown and editable, otherwise to the password box
        /// when one is shown.
        /// </summary>
        public bool FocusEditBox => ShowEditBox && CanEditName;
        public bool FocusPassword => !ShowEditBox && ShowPassword;

        public override bool IsShown
        {
            get { return base.IsShown; }
            set
            {
                if (base.IsShown == value)
                    return;

                base.IsShown = value;

                // Raising the focus properties each time the dialog opens lets the view apply
                // focus again.
                if (base.IsShown)
                {
                    OnPropertyChanged(nameof(FocusEditBox));
                    OnPropertyChanged(nameof(FocusPassword));
                }
            }
        }

        public IObservableCollection<string> UserStrings { get { return m_userStrings; } }

        protected override FrameworkElement GenerateView()
        {
            return new UserLoginView(this);
        }

        /// <summary>
        /// Delegate set by the view to read the first password box; it is null until the view sets
        /// it.
        /// </summary>
        public Func<string> GetPassword { get; set; }
        /// <summary>
        /// EditUser starts both boxes with the sentinel so the stored password is never shown;
        /// other modes start empty.
        /// </summary>
        public string InitialPassword => m_mode == LoginViewMode.EditUser ? DefaultEmptyPassword : "";
        /// <summary>
        /// The view sets these to true once a password box is ready, which triggers Update.
        /// </summary>
        public bool Initialized2 { set { if (value) Update(); } }

        public event Action ResetPassword2;
        public Func<string> GetPassword2 { get; set; }
        public Action<string> SetPassword2 { get; set; }

        public string InitialPassword2 => InitialPassword;
        public bool Initialized { set { if (value) Update(); } }

        public event Action ResetPassword;
        /// <summary>
        /// Editing the first box while the second still holds the sentinel resets the second box,
        /// so a changed password must be typed twice before the boxes match.
        /// </summary>
        public Action PasswordChanged => () =>
        {
            if (GetPassword2() == DefaultEmptyPassword)
                ResetPassword2();
            Update();
        };

        /// <summary>
        /// Mirror of PasswordChanged for edits made in the second box.
        /// </summary>
        public Action PasswordChanged2 => () =>
        {
            if (GetPassword() == DefaultEmptyPassword)
                ResetPassword?.Invoke();
            Update();
        };
    }
}
