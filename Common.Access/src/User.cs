/*
 * Describes one account: its identity, password hash, access levels and flags, with each change
 * raised through SetProperty. Passwords are kept only as the result of SuiteProps.HashString, and
 * checking a password compares hashes. The cipher objects for each account are built lazily from
 * the upper-case Guid string and cached. Changing the Guid clears that cache, so the next read
 * builds them again.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Interfaces.Access;
using System;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Common.SuiteTools;

namespace Common.Access
{
    public class User :
		PropertyChangeHelper,
       IUser
    {
        private Guid m_guid;
        private string m_name;
        private string m_password;
        private AccessLevel m_highestAccessLevel;
        private AccessLevel m_defaultAccessLevel;
        private bool m_isNoahUser;
        private bool m_isOtoAccessUser;
        private bool m_hidden;
        private bool m_noEncryption;
        private ICryptoTransform m_encryptorTransform;
        private ICryptoTransform m_decryptorTransform;

        private const string c_Noah = "(Noah)";

        public Guid Guid
        {
            get { return m_guid; }
            set
            {
                // Clearing both cached transforms makes the next getter call rebuild them from the
                // new Guid.
                if (SetProperty(value, ref m_guid))
                    m_encryptorTransform = m_decryptorTransform = null;
            }
        }

        public string Name
        {
            // Noah users get " (Noah)" added when the stored name does not already contain it. For
            // example, a stored "Clinic" reads as "Clinic (Noah)", and a name that was saved with
            // the suffix is not given a second one. When m_name is null, the IndexOf comparison is
            // false and the result is an empty string.
            get { return m_name + (IsNoahUser && m_name?.IndexOf(c_Noah) == -1 ? $" {c_Noah}" : string.Empty); }
            set { SetProperty(value, ref m_name); }
        }

        public bool Hidden
        {
            get { return m_hidden; }
            set { SetProperty(value, ref m_hidden); }
        }

        public string Password
        {
            get { return m_password; }
            set { SetProperty(value, ref m_password); }
        }

        public AccessLevel HighestAccessLevel
        {
            get { return m_highestAccessLevel; }
            set { SetProperty(value, ref m_highestAccessLevel); }
        }

        public AccessLevel DefaultAccessLevel
        {
            get { return m_defaultAccessLevel; }
            set { SetProperty(value, ref m_defaultAccessLevel); }
        }

        public bool IsNoahUser
        {
            get { return m_isNoahUser; }
            set { SetProperty(value, ref m_isNoahUser); }
        }

        public bool NoEncryption
        {
            get { return m_noEncryption; }
            set { SetProperty(value, ref m_noEncryption); }
        }

        public bool VerifyPassword(string password, bool encryptedPassword)
        {
            // In this mode the caller supplies a value that is already hashed, such as the stored
            // last-user password, so it is compared directly.
            if (encryptedPassword)
                return m_password == password;

            // Plain input is hashed first, so it matches only when it hashes to the same stored
            // value.
            return m_password == EncryptPassword(password);
        }

        public void SetPassword(string password)
        {
            // The empty string is hashed too, which is how new accounts start out.
            Password = EncryptPassword(password);
        }

        public static string EncryptPassword(string password)
        {
            return SuiteProps.HashString(password);
        }

        [System.Security.SecuritySafeCritical]
        private void CreateCryptoTransforms()
        {
            // With NoEncryption set, both fields stay null and both getters return null.
            if (!m_noEncryption)
            {
                m_encryptorTransform = SuiteProps.CreateCryptoTransform(m_guid.ToString().ToUpper(), true);
                m_decryptorTransform = SuiteProps.CreateCryptoTransform(m_guid.ToString().ToUpper(), false);
            }
        }

        [JsonIgnore]
        public ICryptoTransform EncryptorTransform 
        { 
            get
            {
                // The transforms are built on first access and then reused until the Guid changes.
                if (!m_noEncryption && m_encryptorTransform == null)
                {
                    CreateCryptoTransforms();
                }

                return m_encryptorTransform;
            } 
        }

        [JsonIgnore]
        public ICryptoTransform DecryptorTransform 
        {
            get
            {
                if (!m_noEncryption && m_decryptorTransform == null)
                {
                    CreateCryptoTransforms();
                }

                return m_decryptorTransform;
            }
        }
        
        public bool IsOtoAccessUser
        {
            get { return m_isOtoAccessUser; }
            set { SetProperty(value, ref m_isOtoAccessUser); }
        }
    }
}
