/*
 * Runs the access manager against a new temporary folder for each test. The constructor points the
 * shared suite configuration at that folder's settings paths, and each test creates one user
 * through a helper. The tests then check login by name and password, the level chosen at login,
 * changes of level, and login of the last user by a second manager. Dispose clears the shared
 * configuration and deletes the folder, so no test sees another test's users.
 */
using System;
using System.IO;
using Common.Access;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Tests.CommonSuiteTools;
using Xunit;

namespace Tests.CommonAccess
{
    public class AccessManagerTests : IDisposable
    {
        /// <summary>
        /// A GUID suffix gives each test instance its own folder, because xUnit builds a new
        /// instance of the class for every test.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "CommonAccess_" + Guid.NewGuid().ToString("N"));

        public AccessManagerTests()
        {
            Directory.CreateDirectory(m_dir);
            // The helper passes this shared configuration to each manager, so it must be set
            // before any manager is made; each kind of settings gets its own subfolder.
            SuiteProps.Configuration = new FakeConfiguration(m_dir)
            {
                CommonSettingsPath = Path.Combine(m_dir, "Common"),
                UserSettingsPath = Path.Combine(m_dir, "Users"),
                ProtectedSettingsPath = Path.Combine(m_dir, "Protected"),
                DefaultSettingsPath = Path.Combine(m_dir, "Default"),
                OemDefaultSettingsPath = Path.Combine(m_dir, "Oem"),
            };
        }

        public void Dispose()
        {
            SuiteProps.Configuration = null;
            Directory.Delete(m_dir, true);
        }

        private AccessManager NewManagerWithAnna(AccessLevel highest, AccessLevel defaultLevel)
        {
            var manager = new AccessManager(SuiteProps.Configuration);
            manager.CreateUser("Anna", null, "secret", highest, defaultLevel);
            return manager;
        }

        [Fact]
        public void RightPasswordLogsTheUserInAtItsDefaultLevel()
        {
            using (var manager = NewManagerWithAnna(AccessLevel.Technician, AccessLevel.Administrator))
            {
                // The user name is matched without regard to case: the name is written in other
                // capitals than at creation, and the login still succeeds.
                Assert.True(manager.ChangeUser("ANNA", "secret"));

                Assert.Equal("Anna", manager.CurrentUser.Name);
                // Technician ranks above Administrator, so the default fits under the ceiling and
                // is taken as the current level unchanged.
                Assert.Equal(AccessLevel.Administrator, manager.CurrentAccessLevel);
                Assert.Equal(AccessLevel.Technician, manager.HighestAccessLevel);
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            using (var manager = NewManagerWithAnna(AccessLevel.Technician, AccessLevel.Administrator))
            {
                // The password comparison is case sensitive: only the first letter's case differs,
                // the login fails and no user is current.
                Assert.False(manager.ChangeUser("Anna", "Secret"));
                Assert.Null(manager.CurrentUser);
            }
        }

        [Fact]
        public void LevelAboveTheUsersHighestIsRefused()
        {
            // The default above the ceiling is clamped to it at login.
            using (var manager = NewManagerWithAnna(AccessLevel.Administrator, AccessLevel.Supervisor))
            {
                Assert.True(manager.ChangeUser("Anna", "secret"));
                Assert.Equal(AccessLevel.Administrator, manager.CurrentAccessLevel);

                // A level above the ceiling is refused and the current level stays; a level below
                // it is accepted.
                Assert.False(manager.TryToSetAccessLevel(AccessLevel.Technician));
                Assert.Equal(AccessLevel.Administrator, manager.CurrentAccessLevel);
                Assert.True(manager.TryToSetAccessLevel(AccessLevel.User));
                Assert.Equal(AccessLevel.User, manager.CurrentAccessLevel);
            }
        }

        [Fact]
        public void LastUserIsLoggedInAgainByTheNextManager()
        {
            using (var manager = NewManagerWithAnna(AccessLevel.Technician, AccessLevel.Administrator))
                Assert.True(manager.ChangeUser("Anna", "secret"));

            // A fresh manager on the same configuration starts with nobody logged in;
            // LoginLastUser brings back the previous manager's user at that user's default level.
            using (var next = new AccessManager(SuiteProps.Configuration))
            {
                Assert.Null(next.CurrentUser);
                Assert.True(next.LoginLastUser());
                Assert.Equal("Anna", next.CurrentUser.Name);
                Assert.Equal(AccessLevel.Administrator, next.CurrentAccessLevel);
            }
        }
    }
}
