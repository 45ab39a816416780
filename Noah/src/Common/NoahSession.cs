/*
 * Wraps a stored action as a session, loading its contents once and writing them back as a new or
 * updated action. Load prefers the private payload when the vendor and module match, and falls
 * back to parsing the public action; either way the resulting data sets are bound back to this
 * session. The nested NoahData holds the session Guid, the linked journal Guid and the raw session
 * bytes, and is serialized as the private payload. Save either updates the existing action in
 * place or builds and adds a new one, possibly routed through a converted action.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Himsa.Noah.Modules;
using Newtonsoft.Json;
using Noah.Converters;
using NoahData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Action = Himsa.Noah.Modules.Action;

namespace Noah.Common
{
    [JsonObject(MemberSerialization.OptOut)]
    internal class NoahSession : BaseSession
    {
        /// <summary>
        /// Null for a session not yet stored; IsInDatabase, ActionId and the choice between update
        /// and create in Save all hinge on this field.
        /// </summary>
        private Action m_noahAction;

        private NoahData m_noahData;

        public NoahSession(Action noahAction, ModuleId moduleId, Earside earside, IClient client = null)
            : base(moduleId, earside, client)
        {
            if ((m_noahAction = noahAction) != null)
            {
                CreationDate = NoahHelper.GetActionTime(m_noahAction);
                // A default ActionGroup is treated as no group, so Save keeps the action's own
                // group when Group is null.
                Group = m_noahAction.ActionGroup == default ? (DateTime?) null : m_noahAction.ActionGroup;
            }
            // The creation-date fallback below is checked after Load, so it only applies when
            // CreationDate is still default at that point.
            Load();

            // If creation date is unknown use modification date
            if (CreationDate == default && m_noahAction != null)
                CreationDate = m_noahAction.LastModifiedDate == default
                    ? m_noahAction.CreateDate
                    : m_noahAction.LastModifiedDate;
        }

        /// <summary>
        /// Must be assigned before any session with an action is constructed, since the
        /// constructor, Load and Description all call it.
        /// </summary>
        [JsonIgnore]
        public static NoahHelper NoahHelper { get; internal set; }
        /// <summary>
        /// Casts the client to NoahClient, so any other client type throws InvalidCastException
        /// here.
        /// </summary>
        private NoahDatabase Database => ((NoahClient)m_client).NOAHDatabase; // #10217

        //-----------------------------------------------------------------------------------------
        #region IData
        #region BaseData

        protected override bool Load()
        {
            // m_isLoaded is set before any loading, so a nested Load on the same thread, such as
            // one made from the Guid or Journal getters, returns at once.
            lock (this)
            {
                if (m_isLoaded)
                    return false;
                m_isLoaded = true;

                if (m_noahAction == null)
                {
                    // A session without an action starts empty, with a fresh NoahData and
                    // therefore a new Guid.
                    m_dataSets = new List<IDataSet>();
                    m_noahData = new NoahData();
                    return false;
                }

                bool wasModified = IsModified;

                // If compatible always load from private data 
                if (NoahHelper.IsVendorEqual(m_noahAction.ModuleId) && NoahHelper.IsModuleCompatible(m_noahAction.ModuleId))
                {
                    // A failed private load leaves m_noahData null, and LoadPublicData replaces it
                    // with a new NoahData, so such a session gets a new Guid.
                    if (!LoadPrivateData())
                        LoadPublicData();
                }
                else // Different vendor/model or module was not installed yet when this item was saved
                {
                    LoadPublicData();
                }

                if (m_dataSets != null)
                {
                    // Null entries are dropped before each remaining data set is tied to this
                    // session, given the read-only state and observed for changes.
                    m_dataSets.RemoveAll(d => d == null);
                    foreach (var dataSet in m_dataSets)
                    {
                        dataSet.Session = this;
                        dataSet.IsReadOnly = IsReadOnly;
                        dataSet.PropertyChanged += OnDataSetPropertyChanged;
                    }
                }

                HasNewData = false;
                // Change is raised only when the session was modified before loading, since
                // loading itself is not a user edit.
                IsModified = false;
                if (wasModified != IsModified)
                    OnPropertyChanged(nameof(IsModified));
            }
            return true;
        }

        #endregion // BaseData

        #region IObservableData

        [JsonIgnore]
        public override bool IsReadOnly => NoahHelper.IsActionReadOnly(m_noahAction);

        /// <summary>
        /// Implements the <see cref="IObservableData.Description"/> property.
        /// </summary>
        public override string Description
        {
            get
            {
                var description = base.Description;
                // Module name, else the entry assembly name, else empty, then a space and the base
                // text; for example "ModX" and "Left fit" give "ModX Left fit".
                return $@"{NoahHelper.ModuleName ??
                           Assembly.GetEntryAssembly()?.GetName().Name ??
                           string.Empty} {
                    description ?? string.Empty}";
            }
        }
        #endregion // IObservableData

        #region ISession

        #region ICloneable

        public override object Clone()
        {
            // The clone has no action and no client, so it is not in the database and Save will
            // add it as a new action.
            var clone = new NoahSession(null, ModuleId, Earside);
            CloneTo(clone);
            return clone;
        }

        #endregion // ICloneable

        #region IDataManager
        
        public override bool Save(bool asNew = false)
        {
            Action _SaveNewAction(Action action)
            {
                // A non-null Group overrides the action's group, including one just taken from the
                // journal's create date.
                action.ActionGroup = Group ?? action.ActionGroup;
                int actionId = Database.ModuleApi.CurrentSession.Actions.Add(action);
                // Reads the action back by the id returned from Add; null if it cannot be found.
                return Database.ModuleApi.CurrentSession.Actions.FirstOrDefault(bf => bf.Id == actionId);
            }

            // A read-only session can still be saved as a new copy, only not in place.
            if (IsReadOnly && !asNew)
                return false;

            try
            {
                bool wasModified = IsModified;

                if (m_noahAction != null && !asNew)
                {
                    try
                    {
                        NoahActionConverter.PopulateAction(this, m_noahAction);
                    }
                    catch
                    {
                        // Cannot populate old data, force to create a new action
                        asNew = true;
                    }
                }

                if ((m_noahAction == null) || asNew)
                {
                    // A new action gets a data type built from the module, ear side and compatible
                    // format, a description cut to 64 characters (an 80-character text keeps its
                    // first 64) and the helper's device type.
                    var format = DataSetConverter.GetCompatibleFormat(ModuleId);
                    var moduleId = NoahHelper.ModuleIdToNoahCode(ModuleId, Earside, format);

                    // set data
                    m_noahAction = new Action
                    {
                        DataType = NoahHelper.FixDataType(new DataType
                        {
                            Code = moduleId,
                            Format = format,
                            FormatExt = 0,
                        }),

                        Description = Description?.Substring(0, Math.Min(Description.Length, 64)),
                        DeviceType = NoahHelper.DeviceType
                    };

                    NoahActionConverter.PopulateAction(this, m_noahAction);

                    // set action group
                    if (Journal != null && Journal.HasData)
                        m_noahAction.ActionGroup = Journal.CreateDate;

                    // Check if need to send to optimizer instead
                    var optAction = NoahActionConverter.ConvertSaveAction(ModuleId, m_noahAction);
                    // When a converted action comes back, only it is stored, and m_noahAction
                    // keeps the unsaved action; otherwise m_noahAction is replaced by the action
                    // read back from the store.
                    if (optAction != null)
                        _SaveNewAction(optAction);
                    else
                        m_noahAction = _SaveNewAction(m_noahAction);
                }
                else // update m_noahAction
                {
                    // Update Description
                    m_noahAction.Description = Description?.Substring(0, Math.Min(Description.Length, 64));

                    // In the update path a converted action is added as a new action while
                    // m_noahAction stays as it is.
                    var optAction = NoahActionConverter.ConvertSaveAction(ModuleId, m_noahAction);
                    if (optAction != null)
                        _SaveNewAction(optAction);
                } // update m_noahAction

                HasNewData = IsModified = false;
                if (wasModified != IsModified)
                {
                    OnPropertyChanged(nameof(IsModified));
                    OnPropertyChanged(nameof(HasNewData));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged and shown to the user, and Save then returns false.
                ErrorLogger.Log(ErrorLogger.TimedName(nameof(NoahSession) + "_" + nameof(Save)), ex);
                SuiteProps.ErrorMessageBox(ex.Message);
            }
            return false;
        }

        [JsonIgnore]
        public NoahData PrivateData => m_noahData;

        public override Guid Guid
        {
            get
            { 
                // Load makes sure m_noahData exists before its Guid is read.
                Load();
                return m_noahData.Guid; 
            }
            // Assigned values are ignored; the identity always comes from NoahData.
            protected set { }
        }

        public override bool IsInDatabase => m_noahAction != null;

        [JsonIgnore]
        public int ActionId => m_noahAction?.Id ?? -1;

        [JsonIgnore]
        [CloneIgnore]
        public override IJournal Journal
        {
            get // to help late bind Journal to session when it was loaded before journals
            {
                Load();
                if (base.Journal != null)
                    return base.Journal;
                if (Client == null)
                    return null;
                // Lookup falls back from the stored journal Guid to the newest journal created on
                // the same calendar day as CreationDate, and the match is cached in base.Journal.
                var journal = Client.Journals.FirstOrDefault(n => n.Guid == m_noahData.JournalGuid);

                // Use by date
                journal ??= Client.Journals.OrderByDescending(n => n.CreateDate)
                    .FirstOrDefault(n => n.CreateDate.Date == CreationDate.Date);

                base.Journal = journal;
                return base.Journal;
            }
            set
            {
                // Comparing against the getter can itself trigger the late binding above.
                if (value == Journal)
                    return;
                base.Journal = value;
                // A null value stores an empty journal Guid.
                m_noahData.JournalGuid = value?.Guid ?? Guid.Empty;
                OnPropertyChanged(nameof(Journal));
            }
        }

        #endregion // IDataManager

        #endregion // ISession

        #region NoahData

        /// <summary>
        /// Serialized as the action's private payload; Data restamps CurrentVersion each time it is
        /// read.
        /// </summary>
        internal class NoahData
        {
            const short CurrentVersion = 100;

            [JsonProperty]
            public short Version { get; private set; } = CurrentVersion;

            private Guid m_guid;
            private Guid m_journalGuid;
            private byte[] m_sessionData;

            public NoahData()
            {
                m_guid = Guid.NewGuid();
            }

            public NoahData(byte[] data)
            {
                // Version is reset to 0 before loading, so it shows CurrentVersion only if the
                // loaded data carries it.
                Version = 0;
                if (!JsonTools.Load(this, data, JsonTools.Flags.LoadJoke))
                    m_sessionData = null;
            }
            [JsonIgnore]
            public byte[] Data
            {
                get
                {
                    Version = CurrentVersion;
                    JsonTools.Save(this, out var data);
                    return data;
                }
            }

            public Guid JournalGuid { get => m_journalGuid; set => m_journalGuid = value; }

            public byte[] SessionData
            {
                get => m_sessionData;
                set => m_sessionData = value;
            }

            public Guid Guid
            {
                get => m_guid;
                set => m_guid = value;
            }

            /// <summary>
            /// Always null here.
            /// </summary>
            public ISqlDatabase SqlDb => null;

        }
        #endregion // NoahData

        private bool LoadPublicData()
        {
            try
            {
                // Public loading always starts a fresh NoahData, so a Guid or journal link from
                // earlier private data is not kept.
                m_noahData = new NoahData();
                
                // A null parse result yields an empty list rather than null.
                m_dataSets = NoahActionConverter.ParseAction(m_noahAction, NoahHelper)?.ToList() ?? new List<IDataSet>();

                return true;
            }
            catch (Exception ex)
            {
                // The user is warned and the error logged; the caller still continues with
                // whatever m_dataSets holds.
                SuiteProps.WarningMessageBox($"Session cannot be loaded:\n{ex.Message}");
                ErrorLogger.Log(ErrorLogger.TimedName(nameof(NoahSession) + "_" + nameof(LoadPublicData)), ex);
            }
            return false;
        }

        private bool LoadPrivateData()
        {
            // Holding Shift and P skips private data, forcing the public load path.
            if (KeyboardHelper.IsShiftDown && NativeWindowsHelper.IsAsyncKeyState('P'))
                return false;
            try
            {
                var data = m_noahAction.GetPrivateData();
                // An empty or missing payload counts as no private data, so the public load runs
                // instead.
                if (data == null || data.Length == 0)
                    return false;
                m_noahData = new NoahData(data);

                if (m_noahData.SessionData != null)
                {
                    using (var stream = new MemoryStream(m_noahData.SessionData))
                    {
                        // Success requires both a readable payload and a successful LoadBackup of
                        // its session bytes.
                        if (LoadBackup(stream, true))
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ErrorLogger.TimedName(nameof(NoahSession) + "_" + nameof(LoadPrivateData)), ex);
            }
            // Cleared on every failure path so the caller's public load builds its own NoahData.
            m_noahData = null;
            return false;
        }

        #endregion // IData


    }
}
