using System;
using System.Linq;
using System.Reflection;
using System.Windows;

using Common.Data.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using DatabaseSettings = Common.Config.Suite.DatabaseSettings;
using Microsoft.Win32;

namespace SelviTix.Studio.Services
{
    public class SQLExpressControl
    {
        private const string AssemblyName = "SQLExpress";
        private const string ClassName = "Common.Data.SQLExpress.SQLExpressDB";

        public static bool CheckConnection(IConfiguration configuration)
        {
            try
            {
                // If a database is already initialized, use that.
                if (DatabaseManager.Database.DatabaseType == DatabaseType.SQLExpress && DatabaseManager.Database.IsConnected)
                    return true;

                // If SQLExpress module is installed AND the user specified Database = dotNetSQL
                // then we can initialize the database. The SQLExpress module is installed
                // when a user selects the advanced database installation.
                var enableMsSql = Registry.LocalMachine.OpenSubKey(configuration.RegistryKey, false)?.GetValue("EnableMsSql", 0);
                // Only an integer value other than zero enables it; string values or a missing key
                // give false.
                return enableMsSql is int enabled && enabled != 0;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static IDatabase Connect()
        {
            try
            {
                // Retrieve the SQLExpress module, so we can check if the database exists
                var type = Assembly.Load(AssemblyName).GetType(ClassName);
                if (type == null)
                    throw new Exception($"Cannot load {ClassName} from {AssemblyName}");

                // See if database exists by retrieving the Exists static property
                var exists = type?.GetProperty("Exists", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? false;
                if (!(bool)exists)
                    throw new Exception("SelviTix Studio Database doesn't exist");

                // A failed Connect returns null without logging, unlike the thrown failures above.
                if (Activator.CreateInstance(type) is IDatabase db)
                    return db.Connect() == ConnectionResult.Ok ? db : null;

                throw new Exception($"Activator failed for type {type.FullName}");
            }
            catch (Exception ex)
            {
                // Every failure is logged and turned into a null result.
                ErrorLogger.Log(AssemblyName, ex);
            }

            return null;
        }
    }
}
