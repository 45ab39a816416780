/*
 * Remembers which account logged in last and its password hash, so that account can log in again
 * on its own.
 */
using System;

namespace Common.Access
{
    internal class LastUser
    {
        private Guid m_guid;
        private string m_password;

        public Guid Guid
        {
            get { return m_guid; }
            set { m_guid = value; }
        }

        /// <summary>
        /// Holds the hash copied from User.Password and is compared with it as given, without
        /// hashing it again.
        /// </summary>
        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }
    }
}
