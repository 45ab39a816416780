/*
 * Declares the user-account contract. IAccessManager holds the user list, the current and last
 * user and the access level in force, and raises property changes; it must be disposed.
 * IAccessSettings carries login, password-length and lockout numbers plus the Noah access bounds.
 * IUser describes one account with its access bounds, visibility and password.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Access
{
    public interface IAccessManager : INotifyPropertyChanged, IDisposable
    {
        IObservableCollection<IUser> Users { get; }
        /// <summary>
        /// Only name is required. guid is nullable, both access levels default to AccessLevel.User,
        /// and show defaults to true.
        /// </summary>
        IUser CreateUser(string name,
            Guid? guid = null,
            string password = "",
            AccessLevel highestAccess = AccessLevel.User,
            AccessLevel defaultAccess = AccessLevel.User,
            bool show = true);

        IUser CurrentUser { get; }
        IUser LastUser { get; }
        /// <summary>
        /// A user can be switched to by name plus password or by Guid alone, and both overloads
        /// report success as a bool.
        /// </summary>
        bool ChangeUser(string userName, string password);
        bool ChangeUser(Guid guid);
        bool ModifyUser(IUser user);
        bool DeleteUser(IUser user);
        bool LoginLastUser();

        AccessLevel CurrentAccessLevel { get; }
        AccessLevel HighestAccessLevel { get; }
        List<AccessLevel> AvailableAccessLevels { get; }
        bool CanEditAccessLevels { get; set; }
        bool TryToSetAccessLevel(AccessLevel accessLevel);

        IAccessSettings AccessSettings { get; }
        void Save();
        bool Elevate(string userName, string password);
    }

    public interface IAccessSettings
    {
        bool AutoLogin { get; set; }
        int MinimumPasswordLength { get; set; }
        int LockoutAttempts { get; set; }
        int LockoutDelay { get; set; }

        AccessLevel HighestNoahAccessLevel { get; set; }
        AccessLevel DefaultNoahAccessLevel { get; set; }
    }

    public interface IUser : INotifyPropertyChanged
    {
        Guid Guid { get; }
        string Name { get; set; }
        AccessLevel HighestAccessLevel { get; set; }
        AccessLevel DefaultAccessLevel { get; set; }
        bool IsNoahUser { get; set; }
        bool IsOtoAccessUser { get; set; }
        bool Hidden { get; set; }
        /// <summary>
        /// Password is read-only, so changes go through SetPassword and checks go through
        /// VerifyPassword.
        /// </summary>
        string Password { get; }
        void SetPassword(string password);
        bool VerifyPassword(string password, bool encryptedPassword);
        System.Security.Cryptography.ICryptoTransform EncryptorTransform { get; }
        System.Security.Cryptography.ICryptoTransform DecryptorTransform { get; }
    }

}
