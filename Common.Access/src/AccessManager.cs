using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.Common;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Common.SuiteTools;
using Common.Interfaces.Core.Common;

namespace Common.Access
{
    /// <summary>
    /// Owns the user list, the current user and the active and highest access levels. It persists
    /// users, access settings and the last user, unless it was constructed read-only.
    /// </summary>
    public class AccessManager :
        PropertyChangeHelper,
        IAccessManager
    {
        private const string AccessFileName = "AccessSettings.cjson";
        private const string UsersFileName = "Users.cjson";

        private readonly IConfiguration m_configuration;

        private readonly IObservableCollection<IUser> m_users = new AsyncObservableCollection<IUser>();
        private readonly Dictionary<IUser, int> m_loginAttempts = new Dictionary<IUser, int>();
        /// <summary>
        /// Stores all AccessLevels the current user has access to in order from least to most.
        /// </summary>
        private readonly List<AccessLevel> m_availableAccessLevels = new List<AccessLevel>();

        // These users have to be kept as a separated list, because they cannot directly be created as an user object,
        // because the settings folder does not exist at a point before the login window is displayed.
        // Using this as the internal list instead and generating a "fake" user object on demand would make duplicates harder,
        // duplicates would just be "overwritten" in an internal list without any problems on hold.
        private List<User> m_xUsers;

        private IUser m_currentUser;

        private AccessLevel m_currentAccessLevel;
        private AccessLevel m_highestAccessLevel;

        private readonly AccessSettings m_accessSettings;
        private readonly LastUser m_lastUser;

        private readonly bool m_isReadOnly;

        public AccessManager(IConfiguration configuration, bool isReadOnly = false)
        {
            m_configuration = configuration;
            m_isReadOnly = isReadOnly;

            // Load settings before accessing the users, because we might need the access settings when creating the first user.
            m_accessSettings = new AccessSettings();
            // The access settings are loaded first because CreateDefaultUsers reads them when no
            // users file exists.
            JsonTools.LoadSetting(m_accessSettings, AccessFileName, JsonTools.Flags.Configuration);

            // Create a default account, if none exist.
            if (!JsonTools.LoadSetting(this, UsersFileName, JsonTools.Flags.Configuration, new JsonGenericTypeConverter<IUser, User>()))
                CreateDefaultUsers();

            // The handler is attached only after loading, so loading itself does not trigger a
            // save back to disk.
            m_accessSettings.PropertyChanged += OnAccessSettingsPropertyChanged;

            m_lastUser = new LastUser();
            JsonTools.LoadSetting(m_lastUser, "LastUser.cjson", JsonTools.Flags.Configuration);

            // This runs after the normal users are loaded, so ChangeUser always prefers a normal
            // user over an x-user with the same name.
            LoadXUsers();

            SuiteProps.Register<IAccessManager>(this);
        }

        private void LoadXUsers()
        {
            try
            {
                List<User> xUsers = null; // Check == null to see if any XUsers file was found.

                // All xuac files are merged; on duplicate names the user loaded first is kept.
                foreach (var file in Directory.EnumerateFiles(
                    SuiteProps.Configuration.ProtectedSettingsPath,
                    "xuac*.cjson",
                    SearchOption.AllDirectories))
                {
                    var fileUsers = new List<User>();
                    if (JsonTools.Load(
                        fileUsers,
                        file,
                        JsonTools.Flags.Configuration | JsonTools.Flags.ReadOnly))
                    {
                        xUsers ??= new List<User>();
                        // GroupBy keeps the first occurrence per name, so a later file never
                        // replaces an entry already loaded. Name comparison here is
                        // case-sensitive.
                        xUsers = xUsers.Concat(fileUsers).GroupBy(x => x.Name).Select(g => g.First()).ToList();
                    }
                }

                if (xUsers != null)
                {
                    m_xUsers = xUsers;
                    foreach (var xUser in m_xUsers)
                    {
                        // The file value is fed through SetPassword, so the files hold plain
                        // passwords that are hashed on load. Guid.Empty keeps these users out of
                        // SaveLastUser and out of per-user settings folders.
                        xUser.SetPassword(xUser.Password);
                        xUser.Guid = Guid.Empty;
                        xUser.Hidden = true;
                    }
                }
            }
            catch
            {
                // This is not essential, so files that cannot be loaded or if something else goes wrong is simply ignored.
            }
        }

        private void CreateDefaultUsers()
        {
            // The name depends on the configured ceiling: "Administrator" at Administrator or higher,
            // otherwise "User". The account starts with the hash of an empty password.
            IUser user = CreateUser(m_accessSettings.HighestUserAccessLevel >= AccessLevel.Administrator ? "Administrator" : "User");

            user.HighestAccessLevel = m_accessSettings.HighestUserAccessLevel;
            user.DefaultAccessLevel = m_accessSettings.DefaultUserAccessLevel;

            Save(user);
        }

        public IObservableCollection<IUser> Users
        {
            get { return m_users; }
        }

        public bool ModifyUser(IUser user)
        {
            // Levels are refreshed before saving so an edited HighestAccessLevel or
            // DefaultAccessLevel takes effect at once for the logged-in user.
            if (user == m_currentUser)
                UpdateCurrentUser();

            Save(user);

            return true;
        }

        public bool DeleteUser(IUser user)
        {
            // The guid is captured before removal because the settings folder is named after it.
            var guid = user.Guid;

            if (Users.Remove(user))
            {
                // The user's settings folder should exist, but is non-essential so every exception when deleting is caught.
                try
                {
                    Directory.Delete(Path.Combine(m_configuration.UserSettingsPath, guid.ToString()), true);
                }
                catch
                {
                }

                DatabaseManager.DeleteUser(user);
                // Save(null) rewrites only the users file. The deleted user has no personal
                // settings left to write.
                Save(null);

                return true;
            }

            return false;
        }

        private void UpdateCurrentUser()
        {
            UpdateAccessLevels();

            if (m_currentUser == null)
            {
                CurrentAccessLevel = AccessLevel.Lowest;
                HighestAccessLevel = AccessLevel.Lowest;
            }
            else
            {
                // The starting level is the lower of default and highest, so a default above the
                // ceiling is clamped. For example, default Developer with highest Administrator starts at
                // Administrator.
                CurrentAccessLevel = (AccessLevel)Math.Min((int)m_currentUser.HighestAccessLevel, (int)m_currentUser.DefaultAccessLevel);
                HighestAccessLevel = m_currentUser.HighestAccessLevel;
            }
        }

        /// <summary>
        /// An <see cref="IUser"/> object containing information regarding the current user.
        /// </summary>
        [JsonIgnore]
        public IUser CurrentUser
        {
            get { return m_currentUser; }
            private set
            {
                if (value == m_currentUser)
                    return;

                m_currentUser = value;
                OnPropertyChanged("CurrentUser");

                if (m_currentUser == null)
                {
                    CurrentAccessLevel = AccessLevel.Lowest;
                    HighestAccessLevel = AccessLevel.Lowest;
                }
                else
                {
                    // Noah users are overwritten with the current Noah settings on every login, so
                    // edits to their own levels do not last across logins.
                    if (m_currentUser.IsNoahUser)
                    {
                        // Noah users always get the access levels configured for Noah users.
                        m_currentUser.HighestAccessLevel = m_accessSettings.HighestNoahAccessLevel;
                        m_currentUser.DefaultAccessLevel = m_accessSettings.DefaultNoahAccessLevel;
                    }

                    CurrentAccessLevel = (AccessLevel)Math.Min((int)m_currentUser.HighestAccessLevel, (int)m_currentUser.DefaultAccessLevel);
                    HighestAccessLevel = m_currentUser.HighestAccessLevel;
                }

                // The levels are recomputed after HighestAccessLevel is set, because the list is
                // built from m_highestAccessLevel.
                UpdateAccessLevels();
            }
        }

        [JsonIgnore]
        public IUser LastUser
        {
            get
            {
                // This returns null if the remembered guid no longer matches a user, and
                // LoginLastUser then fails.
                return Users.FirstOrDefault(user => user.Guid == m_lastUser.Guid);
            }
        }

        [JsonIgnore]
        public AccessLevel CurrentAccessLevel
        {
            get { return m_currentAccessLevel; }
            private set
            {
                if (SetProperty(value, ref m_currentAccessLevel))
                {
                    // Any level change re-saves the last user. SaveLastUser writes only when the
                    // guid or hash differs.
                    SaveLastUser();
                    OnPropertyChanged(nameof(CanEditAccessLevels));
                }
            }
        }

        /// <summary>
        /// An <see cref="IAccessSettings"/> object containing settings regarding access stuff.
        /// </summary>
        [JsonIgnore]
        public IAccessSettings AccessSettings
        {
            get { return m_accessSettings; }
        }

        /// <summary>
        /// A <see cref="List"/> of <see cref="AccessLevel"/> objects containing all access levels the current user has access to.
        /// </summary>
        /// <remarks>
        /// This is used in the list control for editing systems and licenses.
        /// </remarks>
        [JsonIgnore]
        public List<AccessLevel> AvailableAccessLevels
        {
            get { return m_availableAccessLevels; }
        }

        private bool m_canEditAccessLevels;

        /// <summary>
        /// Returns true if the current user has access to any editable AccessLevel (At least Administrator) and
        /// that the setting in this class for that access level is enabled.
        /// </summary>
        [JsonIgnore]
        public bool CanEditAccessLevels
        {
            // Both the stored flag and the current level's CanChangeAccess must be true.
            get { return m_canEditAccessLevels && CurrentAccessLevel.CanChangeAccess(); }
            set
            {
                SetProperty(value, ref m_canEditAccessLevels);
            }
        }

        /// <summary>
        /// Determines if an user with the specified name exists.
        /// </summary>
        /// <param name="name">The name of the user.</param>
        /// <returns>True if the user exists, false otherwise.</returns>
        public bool UserExists(string name)
            => Users.Any(u => Equals(name, u.Name));

        public bool UserExists(Guid guid)
            => Users.Any(u => Equals(guid, u.Guid));

        public IUser CreateNoahUser(string name, Guid? guid)
        {
            var user = CreateUser(name, guid);

            if (user != null)
            {
                user.IsNoahUser = true;
                user.HighestAccessLevel = m_accessSettings.HighestNoahAccessLevel;
                user.DefaultAccessLevel = m_accessSettings.DefaultNoahAccessLevel;
            }

            return user;
        }

        public IUser CreateOtoAccessUser(string name, Guid? guid)
        {
            var user = CreateUser(name, guid);

            if (user != null)
            {
                user.IsOtoAccessUser = true;
                // OtoAccess users take the Noah access-level settings, unlike regular users.
                user.HighestAccessLevel = m_accessSettings.HighestNoahAccessLevel;
                user.DefaultAccessLevel = m_accessSettings.DefaultNoahAccessLevel;
            }

            return user;
        }

        private IUser CreateUser(string name, Guid? guid = null)
        {
            var user = new User
            {
                Guid = guid ?? Guid.NewGuid(), // Use pre-defined guid if specified or generate a new one.
                Name = name
            };

            user.SetPassword(string.Empty);

            Users.Add(user);

            return user;
        }

        private IUser TryCreateUser(string name, Guid? guid)
        {
            // Returns null on a duplicate name or guid, so the public CreateUser returns null
            // without adding anything. Name comparison here is case-sensitive, unlike login.
            if (UserExists(name) || (guid != null && UserExists((Guid)guid)))
                return null;

            return CreateUserInternal(name, guid);
        }

        public IUser CreateUser
        (
            string name,
            Guid? guid,
            string password = "",
            AccessLevel highestAccess = AccessLevel.User,
            AccessLevel defaultAccess = AccessLevel.User,
            bool show = true
        )
        {
            var user = TryCreateUser(name, guid);
            if (user == null)
            {
                return null;
            }

            user.Hidden = !show;
            user.HighestAccessLevel = highestAccess;
            user.DefaultAccessLevel = defaultAccess;

            user.SetPassword(password);

            Save(user);

            return user;
        }

        private IUser CreateUserInternal(string name, Guid? guid)
        {
            var user = new User
            {
                Guid = guid ?? Guid.NewGuid(), // Use pre-defined guid if specified or generate a new one.
                Name = name
            };

            user.SetPassword(string.Empty);

            Users.Add(user);

            return user;
        }

        public bool LoginLastUser()
        {
            if (LastUser == null)
                return false;

            if (ChangeUser(LastUser, m_lastUser.Password, true))
            {
                // The level is reset to the clamped default even when the user was already
                // current, because the CurrentUser setter returns early if the user has not
                // changed.
                CurrentAccessLevel = (AccessLevel)Math.Min((int)m_currentUser.HighestAccessLevel, (int)m_currentUser.DefaultAccessLevel);

                return true;
            }

            return false;
        }

        public bool ChangeUser(string userName, string password)
        {
            return ChangeUser(userName, password, false);
        }

        private bool ChangeUser(string name, string password, bool encryptedPassword)
        {
            // First we check the list of users, then the xUsers are checked if no match was found.
            var user = Users.FirstOrDefault(u => name.ToLower() == u.Name.ToLower())
                    ?? m_xUsers?.FirstOrDefault(u => name.ToLower() == u.Name.ToLower());

            // User was found.
            return user != null && ChangeUser(user, password, encryptedPassword);
        }

        // ReSharper disable once SuggestBaseTypeForParameter: Intentionally keep this as IUser.
        private bool ChangeUser(IUser user, string password, bool encryptedPassword)
        {
            // Don't allow Noah to unlock the software if the database type isn't Noah Access since it can cause problems.
            if (user.IsNoahUser && DatabaseManager.Database.DatabaseType != DatabaseType.Noah)
                return false;

            if (!user.VerifyPassword(password, encryptedPassword))
            {
                if (m_loginAttempts.ContainsKey(user))
                    m_loginAttempts[user]++;
                else
                    m_loginAttempts.Add(user, 1);

                // Failures are counted per user object, and only failures beyond LockoutAttempts
                // block the UI thread for LockoutDelay milliseconds. A successful login clears the
                // count.
                if (m_loginAttempts[user] > m_accessSettings.LockoutAttempts)
                    using (new WaitCursor())
                        Thread.Sleep(m_accessSettings.LockoutDelay);

                return false;
            }

            m_loginAttempts.Remove(user);
            CurrentUser = user;
            SaveLastUser();

            return true;
        }

        public bool ChangeUser(Guid guid)
        {
            // Switches user by guid without checking a password, and x-users are not searched
            // here.
            var user = Users.FirstOrDefault(n => n.Guid == guid);

            if (user == null)
                return false;

            CurrentUser = user;
            SaveLastUser();

            return true;
        }

        public bool Elevate(string userName, string password)
        {
            // This looks up a user only to raise the ceiling. CurrentUser and CurrentAccessLevel
            // stay as they are, and TryToSetAccessLevel must still be called.
            var user = Users.FirstOrDefault(n => n.Name == userName) ?? m_xUsers?.FirstOrDefault(n => n.Name == userName);

            if (user == null)
                return false;

            if (!user.VerifyPassword(password, false))
            {
                if (m_loginAttempts.ContainsKey(user))
                    m_loginAttempts[user]++;
                else
                    m_loginAttempts.Add(user, 1);

                // Elevation uses its own fixed limits rather than the settings. After more than 5
                // failures the delay grows with the count: the 6th failure waits 12000 ms and the
                // 7th waits 14000 ms.
                if (m_loginAttempts[user] > 5)
                    Thread.Sleep(m_loginAttempts[user] * 2000);

                return false;
            }

            m_loginAttempts.Remove(user);

            // This runs before the ceiling changes, so it rebuilds the list from the old ceiling.
            // The HighestAccessLevel setter rebuilds it again only if the value actually differs.
            UpdateAccessLevels();

            HighestAccessLevel = user.HighestAccessLevel;

            return true;
        }

        /// <summary>
        /// Updates AvailableAccessLevels to contain all AccessLevels between Lowest and Special if the current user's HighestAccessLevel is Special.
        /// </summary>
        private void UpdateAccessLevels()
        {
            m_availableAccessLevels.Clear();

            // Loop from 0 to & including HighestAccess level, so if your current user's HighestAccessLevel is
            // User, it adds Restricted and User to the list.
            for (int i = (int)AccessLevel.Lowest; i <= (int)m_highestAccessLevel; ++i)
            {
                m_availableAccessLevels.Add((AccessLevel)i);
            }

            OnPropertyChanged(nameof(AvailableAccessLevels));
        }

        /// <summary>
        /// Try to set the CurrentAccessLevel
        /// The CurrentAccessLevel can always be set to an AccessLevel of lower or equal rank to the current one.
        /// A Elevation is required to set it to an AccessLevel of higher rank than the current one.
        /// </summary>
        /// <param name="accessLevel">AccessLevel which is requested.</param>
        /// <returns>True if the AccessLevel is lower than or equal the current AccessLevel, or lower or equal to the HighestAccessLevel.</returns>
        public bool TryToSetAccessLevel(AccessLevel accessLevel)
        {
            if (m_currentAccessLevel == accessLevel)
                return true;

            // Any level up to the current ceiling is allowed, whether higher or lower than the
            // current one, so the first condition only matters when the current level already
            // exceeds the ceiling.
            if (accessLevel < m_currentAccessLevel || accessLevel <= m_highestAccessLevel)
            {
                CurrentAccessLevel = accessLevel;
                return true;
            }

            return false;
        }

        private void SaveName(IUser user)
        {
            if (user != null)
                JsonTools.Save(user.Name, Path.Combine(SuiteProps.Configuration.UserSettingsPath, user.Guid.ToString().ToUpper(), "User.json"));
        }

        private void Save(IUser user)
        {
            if (m_isReadOnly)
                return;

            // The whole users list is written on every save, whatever user is passed.
            JsonTools.SaveSetting(this, UsersFileName);

            if (user != null)
            {
                DatabaseManager.SaveUser(user);

                // Personal settings
                JsonTools.SaveSetting(user, Path.Combine(SuiteProps.Configuration.UserSettingsPath, user.Guid.ToString().ToUpper(), "User.cjson"));

                SaveName(user);
            }
        }

        public void Save()
        {
            if (m_isReadOnly)
                return;

            Save(m_currentUser);
            SaveLastUser();
        }

        private void SaveLastUser()
        {
            if (m_isReadOnly)
                return;

            // X-users (empty guid) and Noah users are never remembered for automatic login.
            if (CurrentUser != null && CurrentUser.Guid != Guid.Empty && !CurrentUser.IsNoahUser)
            {
                if (m_lastUser.Guid != CurrentUser.Guid || m_lastUser.Password != CurrentUser.Password)
                {
                    m_lastUser.Guid = CurrentUser.Guid;
                    m_lastUser.Password = CurrentUser.Password;

                    JsonTools.SaveSetting(m_lastUser, "LastUser.cjson", JsonTools.Flags.Configuration);
                }
            }
        }

        [JsonIgnore]
        public AccessLevel HighestAccessLevel
        {
            get { return m_highestAccessLevel; }
            private set
            {
                if (value == m_highestAccessLevel)
                    return;

                m_highestAccessLevel = value;

                UpdateAccessLevels();
                OnPropertyChanged(nameof(HighestAccessLevel));

                // Telemetry records only a hash of the name. m_currentUser must be non-null here
                // when the level is at least Developer.
                if (m_highestAccessLevel >= AccessLevel.Developer)
                {
                    var telemetry = SuiteProps.Resolve<ITelemetryControl>();
                    telemetry?.Event("HighAccessLevel", new List<(string, object)>
                    {
                        ("UserHash", ((uint)m_currentUser.Name.GetHashCode()).ToString()),
                        ("Current", CurrentAccessLevel),
                        ("Highest", HighestAccessLevel)
                    });
                }
            }
        }

        private void OnAccessSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Every change to an access setting rewrites the settings file right away.
            JsonTools.SaveSetting(m_accessSettings, AccessFileName, JsonTools.Flags.Configuration);
        }

        public void Dispose()
        {
            SuiteProps.UnRegister(this);
        }
    }
}
