/*
 * Holds the access policy as observable properties, each setter going through SetProperty so that
 * a change notification is raised only when the value actually differs. AccessManager subscribes
 * to these notifications and rewrites its settings file on every change, so each assignment here
 * is persisted right away.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;

namespace Common.Access
{
    /// <summary>
    /// Persisted access policy. Lockout defaults to 5 failed attempts followed by a 5000 ms delay.
    /// Regular users and Noah users each default to a highest level of Administrator and a default level
    /// of Administrator.
    /// </summary>
    public class AccessSettings :
        PropertyChangeHelper,
        IAccessSettings
    {
        #region Variables

        private bool m_autoLogin;
        private int m_minimumPasswordLength;
        /// <summary>
        /// Once a user's failed-login count exceeds this value, each further failure waits
        /// LockoutDelay; with 5, the sixth failure is the first to wait.
        /// </summary>
        private int m_lockoutAttempts = 5;
        /// <summary>
        /// Passed to Thread.Sleep, so it is in milliseconds.
        /// </summary>
        private int m_lockoutDelay = 5000;
        /// <summary>
        /// Also decides the name of the first account: "Administrator" at Administrator or higher,
        /// otherwise "User".
        /// </summary>
        private AccessLevel m_highestUserAccessLevel = AccessLevel.Administrator;
        private AccessLevel m_defaultUserAccessLevel = AccessLevel.Administrator;
        /// <summary>
        /// Written onto Noah users when they are created and again every time one becomes the
        /// current user.
        /// </summary>
        private AccessLevel m_highestNoahAccessLevel = AccessLevel.Administrator;
        private AccessLevel m_defaultNoahAccessLevel = AccessLevel.Administrator;

        #endregion

        #region Properties

        public bool AutoLogin
        {
            get { return m_autoLogin; }
            set { SetProperty(value, ref m_autoLogin); }
        }

        public int MinimumPasswordLength
        {
            get { return m_minimumPasswordLength; }
            set { SetProperty(value, ref m_minimumPasswordLength); }
        }

        public int LockoutAttempts
        {
            get { return m_lockoutAttempts; }
            set { SetProperty(value, ref m_lockoutAttempts); }
        }

        public int LockoutDelay
        {
            get { return m_lockoutDelay; }
            set { SetProperty(value, ref m_lockoutDelay); }
        }

        public AccessLevel HighestUserAccessLevel
        {
            get { return m_highestUserAccessLevel; }
            set { SetProperty(value, ref m_highestUserAccessLevel); }
        }

        public AccessLevel DefaultUserAccessLevel
        {
            get { return m_defaultUserAccessLevel; }
            set { SetProperty(value, ref m_defaultUserAccessLevel); }
        }

        public AccessLevel HighestNoahAccessLevel
        {
            get { return m_highestNoahAccessLevel; }
            set { SetProperty(value, ref m_highestNoahAccessLevel); }
        }

        public AccessLevel DefaultNoahAccessLevel
        {
            get { return m_defaultNoahAccessLevel; }
            set { SetProperty(value, ref m_defaultNoahAccessLevel); }
        }

        #endregion
    }
}
