/*
 * Builds the Entity Framework connection string from the suite's database settings, using defaults
 * for any unset provider, catalog or server. A SQL Server provider gets a SqlClient string with
 * Windows or SQL login. The SQLite provider gets a file data source with foreign keys on and its
 * own store model resource.
 */
using Common.Config.Suite;
using Common.SuiteTools;
using Common.Data.SQLExpress.EF;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;

namespace Common.Data.SQLExpress
{
    public class ConnectionStringBuilder
    {
        public static string Construct()
        {
            DatabaseSettings dbs = SuiteProps.GetSetting<DatabaseSettings>();
            string provider = dbs.SqlProvider ?? "System.Data.SqlClient";
            // The SQLite provider takes the file named by SqlConnectAddress and its own store model.
            bool isSQLite = provider == SelviTixDBConfiguration.SQLiteProvider;

            // Windows authentication is used exactly when no user name is configured; otherwise
            // the block below adds the SQL login, and a null password becomes empty.
            SqlConnectionStringBuilder providerBuilder = new SqlConnectionStringBuilder()
            {
                InitialCatalog = dbs.SqlCatalog ?? "SelviTixDB",
                DataSource = dbs.SqlConnectAddress ?? "localhost\\SQLEXPRESS",
                IntegratedSecurity = string.IsNullOrEmpty(dbs.SqlUserName),
                MultipleActiveResultSets = true,
            };
            if (!string.IsNullOrEmpty(dbs.SqlUserName))
            {
                providerBuilder.UserID = dbs.SqlUserName;
                providerBuilder.Password = dbs.SqlPassword ?? "";
            }
            // Only the storage model (.ssdl) resource switches with the provider; the conceptual
            // and mapping resources are the same for both.
            EntityConnectionStringBuilder sb = new EntityConnectionStringBuilder()
            {
                Provider = provider,
                ProviderConnectionString = isSQLite
                    ? new DbConnectionStringBuilder { { "Data Source", dbs.SqlConnectAddress }, { "Foreign Keys", true } }.ToString()
                    : providerBuilder.ToString(),
                Metadata = @"res://*/EF.SelviTixDB.csdl|
                     res://*/EF.SelviTixDB" + (isSQLite ? ".SQLite" : "") + @".ssdl|
                     res://*/EF.SelviTixDB.msl"
            };
            return sb.ToString();
        }
    }
}
