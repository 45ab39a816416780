/*
 * Static gateway to an optional OtoAccess database layer, loaded by reflection from an assembly
 * named OtoAccess. GetHelper creates and caches one IOtoAccessHelper in static state shared by all
 * members. IsOtoAccessAvailable caches its answer in a nullable flag, and ConnectToOtoAccess sets
 * that flag to true after a successful Connect. DisconnectFromOtoAccess disposes the helper and
 * clears it so the next use creates a new one, but it leaves the cached availability answer in
 * place.
 */
using System;
using System.Reflection;
using System.Windows;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Microsoft.Win32;
using SelviTix.Studio.Properties;

namespace SelviTix.Studio.Services
{
    public class OtoAccessControl
    {
        private static bool? m_otoAccessAvailable; // null = unknown
        private static Common.Interfaces.Data.IOtoAccessHelper m_otoAccessHelper;
        private static DatabaseSettings m_databaseSettings = null;

        public static IConfiguration Configuration { get; set; }

        public static bool IsOtoAccessAvailable
        {
            get
            {
                // Once set, the flag is not recomputed here, even after DisconnectFromOtoAccess.
                if (m_otoAccessAvailable.HasValue)
                    return m_otoAccessAvailable.Value;

                var helper = GetHelper();
                m_otoAccessAvailable = helper != null && helper.IsOtoAccessInstalled;
                return m_otoAccessAvailable.Value;
            }
        }

        public static Common.Interfaces.Data.IDatabase ConnectToOtoAccess(DatabaseSettings dbSettings = null)
        {
            // variables
            Common.Interfaces.Data.IOtoAccessHelper helper;
            Common.Interfaces.Data.IDatabase db;

            // function calls
            // Connect to OtoAccess
            if ((helper = GetHelper()) == null)
                return null;
            
            // Kept in a static field and not passed to CreateDatabase; the settings stay stored
            // even when the connect below fails.
            m_databaseSettings = dbSettings;
            
            db = helper.CreateDatabase();
            // Anything but Ok means failure.
            if (db.Connect() != Common.Interfaces.Data.ConnectionResult.Ok)
                // Assume the OtoAccess doesn't exist
                return null;

            // A failed connect returns null but leaves the availability flag as it was.
            m_otoAccessAvailable = true;
            return db;
        }

        public static void DisconnectFromOtoAccess()
        {
            if (m_otoAccessHelper != null)
            {
                m_otoAccessHelper.Dispose();
                m_otoAccessHelper = null;
            }
        }

        /// <summary>
        /// Unlike GetHelper, this also stores a null result, which changes nothing since the field
        /// was already null.
        /// </summary>
        public static Common.Interfaces.Data.IOtoAccessHelper OtoAccessHelper => m_otoAccessHelper ?? (m_otoAccessHelper = GetHelper());

        private static Common.Interfaces.Data.IOtoAccessHelper GetHelper()
        {
            if (m_otoAccessHelper != null)
                return m_otoAccessHelper;

            try
            {
                const string assemblyName = "OtoAccess";
                const string className = "OtoAccess.OtoAccessHelper";

                // A failed Assembly.Load, a missing type (a null type makes CreateInstance throw)
                // or a constructor exception all go to the catch and return null without setting
                // the flag.
                m_otoAccessHelper = Activator.CreateInstance(Assembly.Load(assemblyName).GetType(className)) as Common.Interfaces.Data.IOtoAccessHelper;
                if (m_otoAccessHelper == null)
                    m_otoAccessAvailable = false;

                return m_otoAccessHelper;
            }
            catch
            {
            }

            return null;
        }
    }
}
