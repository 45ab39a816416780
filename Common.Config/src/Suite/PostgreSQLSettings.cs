/*
 * Stores the PostgreSQL connection parameters (server, port, catalog, user, password, SSL mode and
 * certificate trust) as editable settings. Each property writes through SetProperty, and its
 * attributes set the group, label, editor and required access level. Most fields start from
 * built-in defaults; the password starts null until it is set.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.Suite
{
    /// <summary>
    /// Settings related to SQL connection.
    /// </summary>
    public class PostgreSQLSettings : Settings
    {
        private string m_address = "localhost";
        /// <summary>
        /// 5432 and the "postgres" user are PostgreSQL's standard default port and administrative
        /// account.
        /// </summary>
        private int m_connectPort = 5432;
        private string m_catalog = "SelviTixDB";
        private string m_username = "postgres";
        /// <summary>
        /// The password has no initializer, so it stays null until set, and it has no Label
        /// attribute, unlike the address, catalog and user name.
        /// </summary>
        private string m_password;
        private PostgreSQLSSLMode m_sslMode = PostgreSQLSSLMode.Prefer;
        private bool m_trustServerCertificate = true;

        #region Properties

        [AccessLevel(AccessLevel.Technician, false)]
        [Group("PostgreSQL")]
        [Label("Server Address")]
        public string ConnectAddress
        {
            get { return m_address; }
            set { SetProperty(value, ref m_address); }
        }
        [AccessLevel(AccessLevel.Technician, false)]
        [Group("PostgreSQL")]
        public int ConnectPort
        {
            get { return m_connectPort; }
            set { SetProperty(value, ref m_connectPort); }
        }

        /// <summary>
        /// Unlike the other connection fields, the catalog needs the Manager access level to
        /// edit.
        /// </summary>
        [AccessLevel(AccessLevel.Manager, false)]
        [Group("PostgreSQL")]
        [Label("Catalog Name")]
        public string Catalog
        {
            get { return m_catalog; }
            set { SetProperty(value, ref m_catalog); }
        }

        [AccessLevel(AccessLevel.Technician, false)]
        [Group("PostgreSQL")]
        [Label("User Name")]
        public string UserName
        {
            get { return m_username; }
            set { SetProperty(value, ref m_username); }
        }
        [AccessLevel(AccessLevel.Technician, false)]
        [Group("PostgreSQL")]
        public string Password
        {
            get { return m_password; }
            set { SetProperty(value, ref m_password); }
        }

        [AccessLevel(AccessLevel.Technician, false)]
        [Group("PostgreSQL")]
        public bool TrustServerCertificate
        {
            get { return m_trustServerCertificate; }
            set { SetProperty(value, ref m_trustServerCertificate); }
        }
        #endregion

        /// <summary>
        /// This property sits outside the Properties region but belongs to the same PostgreSQL
        /// group. It is shown as a combo box and defaults to Prefer.
        /// </summary>
        [AccessLevel(AccessLevel.Technician, false)]
        [Group("PostgreSQL")]
        [Label("SSL Mode")]
        [View(ViewType.ComboBox)]
        public PostgreSQLSSLMode SSLMode
        {
            get { return m_sslMode; }
            set { SetProperty(value, ref m_sslMode); }
        }
    }
}
