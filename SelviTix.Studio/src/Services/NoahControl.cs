/*
 * Manages one process-wide Noah helper, loaded lazily by reflection from the "Noah" assembly, and
 * uses it to connect a database, register or unregister the module, and build IMC server wrappers.
 * All state is held in static fields: the cached helper, a cached availability flag, the settings
 * whose format choice is pushed into the helper, and a locally created IMC wrapper. GetHelper must
 * succeed before anything that touches the helper can work. ConnectToNoah also hooks the settings,
 * so later format changes are re-applied through UpdateFormatOverride. Register and
 * DisconnectFromNoah dispose the helper and clear the cache, so the next use loads a new one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Common.Config.Suite;
using Common.Data.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;

namespace SelviTix.Studio.Services;

public static class NoahControl
{
    #region privates
    /// <summary>
    /// Null until first checked. It is set false when the loaded type is not an INoahHelper, and
    /// true after a successful connect, so IsNoahAvailable stops probing.
    /// </summary>
    private static bool? m_noahAvailable;
    private static INoahHelper m_noahHelper;
    private static DatabaseSettings m_databaseSettings;
    /// <summary>
    /// Typed as object because only its presence is tested; once set, it is reused by every later
    /// local CreateImcServerWrapper call.
    /// </summary>
    private static object m_localImcServerWrapper;
    private static IConfiguration m_configuration;
    #endregion

    #region public
    public static IConfiguration Configuration
    {
        // Resolved from SuiteProps on first read; assigning null makes the next read resolve it
        // again.
        get => m_configuration ?? (m_configuration = SuiteProps.Resolve<IConfiguration>());
        set => m_configuration = value;
    }
    #endregion

    public static short VendorId => Configuration.NoahVendorId;
    public static short ModuleId => Configuration.NoahModuleId;
    public static string ModuleName => Configuration.NoahModuleName;
    public static string IconModulePath => Configuration.NoahIconModulePath;

    #region noah connection
    public static bool IsNoahAvailable
    {
        get
        {
            if (m_noahAvailable.HasValue) return m_noahAvailable.Value;
            var helper = GetHelper();
            // A null helper from a failed load caches false, and the property pattern also
            // requires IsNoahInstalled to be true.
            m_noahAvailable = helper is { IsNoahInstalled: true };
            return m_noahAvailable.Value;
        }
    }
    public static bool IsUsingNoah => Configuration.IsLaunchedByNoah;
    /// <summary>
    /// Reading NoahHelper here can load and cache the helper as a side effect.
    /// </summary>
    public static bool IsUsingImc => IsUsingNoah && NoahHelper.IsLauchedWithImc;

    public static IDatabase ConnectToNoah(DatabaseSettings dbSettings = null)
    {
        // The helper must be fetched first because UpdateFormatOverride below does nothing while
        // m_noahHelper is null.
        var helper = GetHelper();
        if (helper == null) return null;
            
        if (IsUsingImc)
            DatabaseManager.LoadDataPolicy = DatabaseManager.LoadDataPolicyType.Specified;

        // Passing null drops any earlier settings, and the existing format override is then left
        // as it was.
        m_databaseSettings = dbSettings;
        if (m_databaseSettings != null)
        {
            m_databaseSettings.PropertyChanged += OnDatabaseSettingsPropertyChanged;
            UpdateFormatOverride();
        }

        var db = helper.CreateDatabase();
        var connectionResult = db.Connect();
        // Anything but Ok gives up at once, except NotRegistered, which can be recovered below.
        if (connectionResult is not (ConnectionResult.Ok or ConnectionResult.NotRegistered)) return null;
        if (connectionResult == ConnectionResult.NotRegistered)
        {
            // Registration uses the configured identity and version, then Connect is tried once
            // more; a second failure returns null.
            if (!helper.RegisterModule(VendorId, ModuleId, ModuleName, IconModulePath, Configuration.VersionText))
                return null;
            connectionResult = db.Connect();
            if (connectionResult != ConnectionResult.Ok) return null;
        }

        // Success also answers IsNoahAvailable without another installation check.
        m_noahAvailable = true;
        return db;
    }

    public static void DisconnectFromNoah()
    {
        if (m_noahHelper == null) return;
        m_noahHelper.Dispose();
        m_noahHelper = null;
    }

    public static bool Register
    (
        bool doRegister,
        ModuleId[] supportedModules = null,
        bool interactive = false
    )
    {
        INoahHelper helper = null;
        try
        {

            helper = GetHelper();
            if (helper == null) return false;
            // Stays true when unregistering, since the outcome of UnRegisterModule is not checked.
            var result = true;
            if (doRegister)
                result = helper.RegisterModule(VendorId, ModuleId, ModuleName, IconModulePath,
                    Configuration.VersionText, supportedModules, interactive);
            else
                helper.UnRegisterModule(VendorId, ModuleId);
            // The helper is the cached one: it is disposed and the cache cleared, so later use
            // gets a new one through GetHelper.
            helper.Dispose();
            m_noahHelper = null;
            return result;
        }
        catch (Exception ex)
        {
            // Only interactive callers see the full exception text; the result is false either
            // way.
            if (interactive) SuiteProps.WarningMessageBox(ex.ToString());
            helper?.Dispose();
            m_noahHelper = null;
            return false;
        }
    }
    #endregion

    #region noah helper
    public static INoahHelper NoahHelper => m_noahHelper ?? (m_noahHelper = GetHelper());
    /// <summary>
    /// Returns the cached helper or creates the type by name. On any exception nothing is cached,
    /// so the next call retries the load.
    /// </summary>
    private static INoahHelper GetHelper()
    {
        if (m_noahHelper != null) return m_noahHelper;
        try
        {
            m_noahHelper = Activator.CreateInstance(Assembly.Load("Noah").GetType("Noah.NoahHelper")) as INoahHelper;
            if (m_noahHelper != null)
            {
                // The helper is given the configured identity before any caller uses it.
                m_noahHelper.VendorId = VendorId;
                m_noahHelper.ModuleId = ModuleId;
                m_noahHelper.ModuleName = ModuleName;
            }
            else m_noahAvailable = false;

            return m_noahHelper;
        }
        catch (Exception ex )
        {
            // An exception whose inner cause is a missing file is treated as Noah being absent and
            // is not logged.
            if (ex.InnerException is not System.IO.FileNotFoundException)
                ErrorLogger.Log("NOAHConnection", ex);
        }
        return null;
    }
    /// <summary>
    /// Sets the helper's PreferredDataFormats from the settings. An explicit NoahDataFormats map
    /// wins; otherwise NoahDataFormat builds a map per module. With no settings at all, the
    /// override is cleared.
    /// </summary>
    private static void UpdateFormatOverride()
    {
        if(m_noahHelper == null) return;
        if (m_databaseSettings != null)
        {
            if (m_databaseSettings.NoahDataFormats != null)
                m_noahHelper.PreferredDataFormats = m_databaseSettings.NoahDataFormats;
            else
            {
                // Every ModuleId except Undefined takes part in the map.
                var modules = Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>().Where(m => m != Common.Interfaces.Enums.ModuleId.Undefined);
                System.Collections.Generic.Dictionary<ModuleId, short> mixed = null;
                switch (m_databaseSettings.NoahDataFormat)
                {
                    case NoahDataFormat.Compatible:
                        mixed = new System.Collections.Generic.Dictionary<ModuleId, short>();
                        foreach (var module in modules)
                        {
                            try
                            {
                                // Entries are keyed by the module each one saves into, so when two
                                // modules save into the same one, the later one in enum order
                                // wins. A module whose conversion throws is left out.
                                mixed[module.DataSaveIn()] = module.ToNoahFormat(true);
                            }
                            catch
                            {
                            }
                        }

                        // Compatible and Legacy share the assignment in default; Latest and unknown values
                        // reach it with mixed still null, which clears the override.
                        goto default;
                    case NoahDataFormat.Legacy:
                        mixed = new System.Collections.Generic.Dictionary<ModuleId, short>();
                        foreach (var module in modules)
                        {
                            try
                            {
                                mixed[module.DataSaveIn()] = module.ToLegacyNoahFormat();
                            }
                            catch
                            {
                            }
                        }

                        goto default;
                    case NoahDataFormat.Latest:
                    default:
                        m_noahHelper.PreferredDataFormats = mixed;
                        break;
                }
            }
        }
        else m_noahHelper.PreferredDataFormats = null;
    }
    #endregion
    #region IMC

    /// <summary>
    /// When local is false, the helper's wrapper is used, giving false if there is no helper. When
    /// local is true, a standalone wrapper is built once and cached.
    /// </summary>
    public static bool CreateImcServerWrapper(IModuleController moduleController, bool local)
    {

        // Do not use the local Noah if linked to Noah imc server
        if(!local)
            return NoahHelper?.CreateImcServerWrapper(moduleController)??false;

        // for ease of dependency, we will just assume we can load this assembly
        if (m_localImcServerWrapper == null)
        {
            try
            {
                var assembly = Assembly.Load("Imc");
                if (assembly == null)
                {
                    ErrorLogger.Log("IMC", "Cannot load assembly IMC");
                    return false;
                }

                // If the created type is not an IImcCreator, the cache stays null, so false is
                // returned and the next call tries again.
                m_localImcServerWrapper =
                    Activator.CreateInstance(assembly.GetType("Common.Imc.ImcCreator")) is not IImcCreator
                        creator
                        ? null
                        : creator.CreateStandaloneImcServerWrapper(moduleController);
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("IMC", ex.ToString());
                // The failure is logged, then rethrown to the caller.
                throw;
            }
        }
        return m_localImcServerWrapper != null;
    }
    #endregion
    #region private methods
    /// <summary>
    /// Only the two format properties recompute the override; changes to other properties are
    /// ignored.
    /// </summary>
    private static void OnDatabaseSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(DatabaseSettings.NoahDataFormat):
                UpdateFormatOverride();
                break;
            case nameof(DatabaseSettings.NoahDataFormats):
                UpdateFormatOverride();
                break;
        }
    }

    
    #endregion
}
