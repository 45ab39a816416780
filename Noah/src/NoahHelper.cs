/*
 * Wraps the Noah module API for one module, identified by a vendor id and a module id. It connects
 * and disconnects, registers and unregisters the module with its data types, maps module ids to
 * data type codes, and decides whether the current user may edit an action. The static constructor
 * reads the installed Noah version once from the registry. That version selects the Tinnitus code
 * and decides whether users are matched by GUID or by initials. ModuleApi creates its ModuleAPI
 * instance on first use and Disconnect disposes it, so a later call gets a fresh instance.
 * NoahLaunchInfo parses command-line arguments into a launch flag, action id, module id and print
 * request.
 */
#define TRACE

#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Himsa.Noah.Modules;
using Microsoft.Win32;
using Action = Himsa.Noah.Modules.Action;
using DataType = Himsa.Noah.Modules.DataType;
using Protocol = Himsa.Noah.Modules.Registration.Protocol;

#endregion

namespace Noah {
    public class NoahHelper : INoahHelper, IDisposable {
        public object m_noahLockObject = new object();
        private ModuleAPI m_moduleApi;
        private bool m_isConnected;
        /// <summary>
        /// Caches the result of IsLauchedWithImc; null means not yet computed.
        /// </summary>
        private bool? m_isImc;
        private NoahCallbackHandler m_callBackHandler = new NoahCallbackHandler(null);
        private object m_imcServerWrapper;
        /// <summary>
        /// Stays null if the registry value is missing, unparsable or unreadable, and is shared by
        /// every instance.
        /// </summary>
        private static readonly Version m_noahVersion;

        public short DeviceType { get; set; } = 1;

        /// <summary>
        /// Runs once per type. Any failure, such as a non-string registry value failing the cast,
        /// is swallowed and leaves the version null.
        /// </summary>
        static NoahHelper() {
            try {
                // HKEY_LOCAL_MACHINE\SOFTWARE\HIMSA\Installationinfo\Noah\v4 string 'Version', if it exists and parses use that version
                if (m_noahVersion == null) {
                    // OpenSubKey returns null when the key is absent, so a missing installation
                    // falls through without an exception.
                    var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HIMSA\Installationinfo\Noah\v4");

                    if (key != null) {
                        var value = (string) key.GetValue("Version");
                        if (!string.IsNullOrEmpty(value) && Version.TryParse(value, out var ver)) {
                            m_noahVersion = ver;
                        }
                    }
                }
            }
            catch {
            }
        }

        public static Version NoahVersion => m_noahVersion;

        public Version Version => m_noahVersion;

        public IDatabase CreateDatabase() => new NoahDatabase(this);

        #region IDisposable Members

        public void Dispose() {
            Disconnect();

            m_noahLockObject = null;
            m_callBackHandler = null;
        }

        #endregion

        /// <summary>
        /// Created on first use and cleared again by Disconnect, so the property never returns null
        /// but may hand back a new instance after a disconnect.
        /// </summary>
        public ModuleAPI ModuleApi => m_moduleApi ?? (m_moduleApi = new ModuleAPI());

        internal NoahCallbackHandler SCallBackHandler => m_callBackHandler;

        public short VendorId { get; set; }

        public short ModuleId { get; set; }

        public string ModuleName { get; set; }

        /// <summary>
        /// Packs the vendor into the high 16 bits and the module into the low 16 bits; for example,
        /// VendorId 3 and ModuleId 7 give (3 &lt;&lt; 16) | 7 = 196615.
        /// </summary>
        public int VendorModuleId => VendorId << 16 | ModuleId;

        /// <summary>
        /// Reverses the packing above; 196615 &gt;&gt; 16 gives 3.
        /// </summary>
        public static int ToVendor(int noahModuleId) => noahModuleId >> 16;

        /// <summary>
        /// Keeps the low 16 bits; 196615 &amp; 0xFFFF gives 7.
        /// </summary>
        public static int ToModule(int noahModuleId) => noahModuleId & 0xFFFF;


        public bool IsVendorEqual(int noahModuleId) => ToVendor(noahModuleId) == VendorId;

        public bool IsModuleEqual(int noahModuleId) => ToModule(noahModuleId) == ModuleId;

        /// <summary>
        /// A module matches when its low 16 bits equal ModuleId, and ids 6001 and 6002 are accepted
        /// as well whatever this module's own id is.
        /// </summary>
        public bool IsModuleCompatible(int noahModuleId) {
            var isSameModule = IsModuleEqual(noahModuleId);

            if (!isSameModule) {
                switch (ToModule(noahModuleId)) {
                    case 6001:
                    case 6002:
                        isSameModule = true;
                        break;
                }
            }

            return isSameModule;
        }

        /// <summary>
        /// True only for the same vendor with a module part in the inclusive range 5000 to 5020.
        /// </summary>
        public bool IsAvant(int noahModuleId) => IsVendorEqual(noahModuleId) && (ToModule(noahModuleId) >= 5000 && ToModule(noahModuleId) <= 5020);

        /// <summary>
        /// The checks run in order, and the first that fails makes the action read-only: same
        /// vendor, same user, compatible module, then last change today. A null action counts as
        /// editable. For example, a same-user, same-module action last changed yesterday is
        /// read-only.
        /// </summary>
        public bool IsActionReadOnly(Action noahAction) {
            if (noahAction == null) return false;

            if (!IsVendorEqual(noahAction.ModuleId)) return true;

            if (!IsSameUser(noahAction)) return true;

            if (!IsModuleCompatible(noahAction.ModuleId)) return true;

            return GetActionTime(noahAction).Date != DateTime.Today;
        }

        public DateTime GetActionTime(Action noahAction) {
            // An unset LastModifiedDate (default DateTime) falls back to CreateDate.
            var date = noahAction.LastModifiedDate == default ? noahAction.CreateDate : noahAction.LastModifiedDate;

            // Treats an unspecified kind as local time, so the date compared against
            // DateTime.Today in IsActionReadOnly is read as local.
            return date.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(date, DateTimeKind.Local)
                : date;
        }

        public ConnectionResult Connect() {
            if (m_isConnected) return ConnectionResult.Ok;

            // The flag is set before the call and reset on every failure path, so a failed attempt
            // leaves the helper disconnected and a later Connect retries.
            m_isConnected = true;

            ConnectRes success;

            try {
                success = ModuleApi.Connect(VendorModuleId, m_callBackHandler, false, true);
            }
            catch (Exception) {
                m_isConnected = false;
                return ConnectionResult.NoahException;
            }

            switch (success) {
                case ConnectRes.Success:
                // An already-connected module is treated as a successful connection.
                case ConnectRes.ModuleAlreadyConnected:
                    return ConnectionResult.Ok;
                case ConnectRes.RegModuleDataMissing:
                    m_isConnected = false;
                    return ConnectionResult.NotRegistered;
                default:
                    m_isConnected = false;
                    return ConnectionResult.UnknownSuccessResult;
            }
        }

        /// <summary>
        /// Only releases the API when connected; the instance is disposed and cleared so that
        /// ModuleApi builds a new one on the next use.
        /// </summary>
        public void Disconnect() {
            if (m_isConnected) {
                m_isConnected = false;
                if (m_moduleApi != null) {
                    m_moduleApi.Disconnect();
                    m_moduleApi.Dispose();
                    m_moduleApi = null;
                }
            }
        }

        /// <summary>
        /// Tests the installation by constructing a throwaway ModuleAPI; if the constructor throws,
        /// the result is false.
        /// </summary>
        public bool IsNoahInstalled {
            get {
                try {
                    // Any existing instance, including one created lazily by ModuleApi without
                    // connecting, already proves that the API loaded.
                    if (m_moduleApi != null) return true; // we are connected, no need to test more.

                    using (new ModuleAPI()) {
                        return true;
                    }
                }
                catch (Exception) {
                }

                return false;
            }
        }

        /// <summary>
        /// Builds the data type list for registration. A null supportedModules includes all six
        /// modules; otherwise only the listed ones are included.
        /// </summary>
        private List<Himsa.Noah.Modules.Registration.DataType> GetDataTypes(ModuleId[] supportedModules = null) {
            var dataTypes = new List<Himsa.Noah.Modules.Registration.DataType>();
            
            Add(global::Common.Interfaces.Enums.ModuleId.Aud,
                ModuleIdExtensions.SupportedNoahFormats(global::Common.Interfaces.Enums.ModuleId.Aud),
                singleSide: true);

            Add(global::Common.Interfaces.Enums.ModuleId.Rem,
                ModuleIdExtensions.SupportedNoahFormats(global::Common.Interfaces.Enums.ModuleId.Rem));

            Add(global::Common.Interfaces.Enums.ModuleId.Hit,
                ModuleIdExtensions.SupportedNoahFormats(global::Common.Interfaces.Enums.ModuleId.Hit));

            Add(global::Common.Interfaces.Enums.ModuleId.Imp,
                ModuleIdExtensions.SupportedNoahFormats(global::Common.Interfaces.Enums.ModuleId.Imp));

            Add(global::Common.Interfaces.Enums.ModuleId.Vo,
                ModuleIdExtensions.SupportedNoahFormats(global::Common.Interfaces.Enums.ModuleId.Vo));

            Add(global::Common.Interfaces.Enums.ModuleId.Tinnitus,
                ModuleIdExtensions.SupportedNoahFormats(global::Common.Interfaces.Enums.ModuleId.Tinnitus),
                singleSide: true);

            return dataTypes;

            // Single-side modules add one entry per format, using the Multi side. The others add a
            // Left and a Right entry per format. For example, Rem with two formats yields four
            // entries, codes 3 and 4 for each format.
            bool Add(ModuleId moduleId, short[] formats, bool singleSide = false) {
                if (supportedModules == null || supportedModules.Any(m => m == moduleId)) {
                    foreach (var format in formats) {
                        if (singleSide) {
                            var noahCode = ModuleIdToNoahCode(moduleId, Earside.Multi, format);
                            // A zero code is skipped rather than registered.
                            if (noahCode != 0)
                                dataTypes.Add(new Himsa.Noah.Modules.Registration.DataType {
                                    DataTypeCode = noahCode,
                                    DataFmtStd = format
                                });
                        }
                        else {
                            var noahCode = ModuleIdToNoahCode(moduleId, Earside.Left, format);
                            if (noahCode != 0)
                                dataTypes.Add(new Himsa.Noah.Modules.Registration.DataType {
                                    DataTypeCode = noahCode,
                                    DataFmtStd = format
                                });
                            noahCode = ModuleIdToNoahCode(moduleId, Earside.Right, format);
                            if (noahCode != 0)
                                dataTypes.Add(new Himsa.Noah.Modules.Registration.DataType {
                                    DataTypeCode = noahCode,
                                    DataFmtStd = format
                                });
                        }
                    }

                    return true;
                }

                return false;
            }
        }



        /// <summary>
        /// Registers the entry executable as the module's program, print handler and, unless an
        /// icon path is given, button DLL. The one data type list serves as the protocol types,
        /// ActionMake and ActionShow. Failures are logged and return false, and interactive mode
        /// also shows them in a message box.
        /// </summary>
        public bool RegisterModule(short manufactureId, short moduleId, string moduleName, string iconModulePath, string version, ModuleId[] supportedModules = null, bool interactive = false) {
            try {
                var dataTypes = GetDataTypes(supportedModules);

                var registrationData = new RegistrationData {
                    ModuleName = moduleName,
                    ModuleCategory = 1,
                    ExePath = System.Reflection.Assembly.GetEntryAssembly().Location,
                    ManufacturerId = manufactureId,
                    ManufacturerModuleId = moduleId,
                    ButtonDLLPath = iconModulePath ?? System.Reflection.Assembly.GetEntryAssembly().Location,
                    HelpPath = "",
                    PrintHandler = System.Reflection.Assembly.GetEntryAssembly().Location,
                    Show = true,
                    Version = version.Length > 20 ? version.Substring(0, 20) : version,
                    Protocols = new List<Protocol>(1) {
                        new Protocol {
                            Code = 2,
                            DataTypes = dataTypes
                        }
                    },
                    ActionMake = dataTypes,
                    ActionShow = dataTypes,
                    IMCServer = supportedModules != null && !supportedModules.Any(m => m == global::Common.Interfaces.Enums.ModuleId.Rem) ? null : System.Reflection.Assembly.GetEntryAssembly().Location,
                    UninstallCmd = ""
                };


                // Disposes the registration data once registration finishes or throws.
                using (registrationData) {
                    using (var registration = new Registration()) {
                        var success = registration.RegisterModule(registrationData);

                        if (interactive) {
                            if (success) {
                                SuiteProps.WinMessageBox("Successfully registred module");
                            }
                            else {
                                SuiteProps.WinMessageBox("Cannot register module (already registered?)");
                            }
                        }

                        return success;
                    }
                }
            }
            catch (Exception e) {
                if (interactive) {
                    SuiteProps.WinMessageBox(e.ToString());
                }

                ErrorLogger.Log("NOAH", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Computed once and cached. The first read calls Connect as a side effect, and if that
        /// connection fails, false is cached for the life of the object.
        /// </summary>
        public bool IsLauchedWithImc {

            get {
                if (m_isImc == null) {
                    var conn = Connect();

                    m_isImc = conn == ConnectionResult.Ok && ModuleApi.GetLaunchInfo().IMCClient != null;
                }

                return m_isImc.Value;
            }
        }

        /// <summary>
        /// For codes 125 and 126 the format is reset to 0 before the data type is returned; other
        /// codes pass through unchanged.
        /// </summary>
        public DataType FixDataType(DataType dataType) {
            if (dataType.Code == 125 || dataType.Code == 126) {
                dataType.Format = 0;
            }

            return dataType;
        }

        /// <summary>
        /// Left selects the first code of each pair, and any other side, including Multi, selects
        /// the second. Aud and TestSystem ignore the side, and the format argument does not affect
        /// the result. Modules not listed throw an ArgumentException.
        /// </summary>
        public short ModuleIdToNoahCode(ModuleId moduleId, Earside earside, short format) {
            switch (moduleId) {
                case global::Common.Interfaces.Enums.ModuleId.Aud:
                    return 1;
                case global::Common.Interfaces.Enums.ModuleId.Rem:
                    switch (earside) {
                        case Earside.Left: return 3;
                        default:           return 4;
                    }
                case global::Common.Interfaces.Enums.ModuleId.Hit:
                    switch (earside) {
                        case Earside.Left: return 5;
                        default:           return 6;
                    }
                case global::Common.Interfaces.Enums.ModuleId.Vo:
                    switch (earside) {
                        case Earside.Left: return 23;
                        default:           return 24;
                    }
                case global::Common.Interfaces.Enums.ModuleId.Imp:
                    switch (earside) {
                        case Earside.Left: return 15;
                        default:           return 16;
                    }
                case global::Common.Interfaces.Enums.ModuleId.Tinnitus:
                    // The Tinnitus code depends on the installed Noah version: versions below 4.15
                    // get 126, later ones get 270.
                    if (NoahVersion < new Version(4, 15)) return 126;
                    return 270;
                case global::Common.Interfaces.Enums.ModuleId.TestSystem:
                    return 1;
                default: throw new ArgumentException("NoahCode not defined for ModuleId.");
            }
        }

        /// <summary>
        /// Any exception from unregistering is swallowed, so the caller gets no indication of
        /// failure.
        /// </summary>
        public void UnRegisterModule(short manufactureId, short moduleId) {
            try {
                using (var registration = new Registration()) {
                    registration.UnRegisterModule(manufactureId, moduleId);
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// The user GUID is read inside a method kept out of its caller, so that member access is
        /// compiled only when this method is actually called, which happens after the version
        /// check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        Guid? InternalGetUserGUID() => m_moduleApi.CurrentUser?.UserGUID;

        [MethodImpl(MethodImplOptions.NoInlining)]
        Guid? InternalGetActionUserGUID(Action action) => action?.UserGUID;

        /// <summary>
        /// Returns null for versions below 4.12. If no version was read, the CompareTo call on null
        /// throws and the catch also returns null.
        /// </summary>
        public Guid? GetUserGUID() {
            try {
                if (NoahVersion.CompareTo(new Version(4, 12)) < 0) {
                    return null;
                }
                else {
                    return InternalGetUserGUID();
                }
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Without a user GUID, users match by initials, and empty action initials never match.
        /// With a GUID, the GUIDs must be equal. A null action or any exception counts as the same
        /// user.
        /// </summary>
        public bool IsSameUser(Action action) {
            try {
                if (action == null) return true;

                if (NoahVersion.CompareTo(new Version(4, 12)) < 0 || GetUserGUID() == null) {
                    return !string.IsNullOrEmpty(action.UserInitials) && Equals(m_moduleApi.CurrentUser.Initials, action.UserInitials);
                }

                return Equals(GetUserGUID(), InternalGetActionUserGUID(action));
            }
            catch {
                return true;
            }
        }

        public string GetUserName() => m_moduleApi.CurrentUser?.Name;

        /// <summary>
        /// Returns null when no user is current; SetUserData, by contrast, requires a current user.
        /// </summary>
        public byte[] GetUserData() => ModuleApi.CurrentUser?.GetSetupData();

        public void SetUserData(byte[] data) => ModuleApi.CurrentUser.SetSetupData(data);

        /// <summary>
        /// Builds the wrapper at most once, and only when the launch info carries an IMC client.
        /// The assembly named Imc is loaded, and its creator type is instantiated by reflection.
        /// </summary>
        public bool CreateImcServerWrapper(global::Common.Interfaces.ModuleInterface.IModuleController moduleController) {
            if (m_imcServerWrapper == null && ModuleApi.GetLaunchInfo().IMCClient != null) {
                try {
                    var imcPlugin = System.Reflection.Assembly.Load("Imc");
                    if (imcPlugin == null) {
                        ErrorLogger.Log("IMC", "Cannot load assembly IMC");
                        return false;
                    }
                    // If the loaded type does not implement IImcCreator, the cast gives null, no
                    // wrapper is built and the method returns false.
                    var creator = Activator.CreateInstance(imcPlugin.GetType("Common.Imc.ImcCreator")) as global::Common.Interfaces.Data.IImcCreator;
                    m_imcServerWrapper = creator?.CreateImcServerWrapper(ModuleApi.GetLaunchInfo().IMCClient, moduleController);
                }
                catch (Exception e) {
                    ErrorLogger.Log("NOAH_IMC", e.ToString());
                    // The exception is logged and rethrown, so the caller still sees the failure.
                    throw;
                }
            }

            // Also returns true when a wrapper was built by an earlier call.
            return m_imcServerWrapper != null;
        }

        /// <summary>
        /// Forwards to a static setting on the converter, so every instance reads and writes the
        /// same dictionary.
        /// </summary>
        public IDictionary<ModuleId, short> PreferredDataFormats {
            get => NoahData.DataSetConverter.PreferredDataFormats; 
            set => NoahData.DataSetConverter.PreferredDataFormats = value;
        }
    }



    /// <summary>
    /// Only arguments starting with -NoahModuleAPI, compared case-insensitively, are read. For
    /// example, "-NoahModuleAPI Action=42 Module=7 Print=True" gives StartedByNoah true, ActionId
    /// 42, ModuleId 7 and Print true.
    /// </summary>
    class NoahLaunchInfo {
        /// <summary>
        /// Null when no module value was given, while a missing action value leaves ActionId at 0.
        /// </summary>
        private readonly int? m_moduleId;
        private readonly int m_actionId;
        private readonly bool m_print;
        private readonly bool m_startedByNoah;
        private readonly System.Text.RegularExpressions.Regex m_actionRegex = new System.Text.RegularExpressions.Regex("action\\=(\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        private readonly System.Text.RegularExpressions.Regex m_moduleRegex = new System.Text.RegularExpressions.Regex("module\\=(\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        public NoahLaunchInfo(string[] args) {
            // When several matching arguments are present, later values overwrite earlier ones.
            foreach (var arg in args.Where(arg => arg.StartsWith("-NoahModuleAPI", true, System.Globalization.CultureInfo.InvariantCulture))) {
                m_startedByNoah = true;

                if (m_actionRegex.IsMatch(arg)) {
                    var match = m_actionRegex.Match(arg);
                    // XmlConvert throws an OverflowException for a digit run beyond the Int32
                    // range.
                    m_actionId = System.Xml.XmlConvert.ToInt32(match.Groups[1].Captures[0].Value);
                }

                if (m_moduleRegex.IsMatch(arg)) {
                    m_moduleId = System.Xml.XmlConvert.ToInt32(m_moduleRegex.Match(arg).Groups[1].Captures[0].Value);
                }

                // Unlike the regex matches, this test is case-sensitive, so "print=true" does not
                // set the flag.
                if (arg.Contains("Print=True")) {
                    m_print = true;
                }
            }
        }

        public bool StartedByNoah => m_startedByNoah;

        public int? ModuleId => m_moduleId;

        public int ActionId => m_actionId;

        public bool Print => m_print;
    }
}
