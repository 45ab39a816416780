using Common.Config.Suite;
using Common.SuiteTools;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;

namespace Common.Data.SQLExpress
{
    public class ConnectionStringBuilder
    {
        public static string Construct()
        {
            DatabaseSettings dbs = SuiteProps.GetSetting<DatabaseSettings>();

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
            EntityConnectionStringBuilder sb = new EntityConnectionStringBuilder()
            {
                Provider = dbs.SqlProvider ?? "System.Data.SqlClient",
                ProviderConnectionString = providerBuilder.ToString(),
                Metadata = @"res://*/EF.SelviTixDB.csdl|
                     res://*/EF.SelviTixDB.ssdl|
                     res://*/EF.SelviTixDB.msl"
            };
            return sb.ToString();
        }
    }
}
