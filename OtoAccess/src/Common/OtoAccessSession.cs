/*
 * Wraps a stored database session so that the application can work on it as one of its own
 * sessions. Building an instance links the stored session and loads the first stored test into a
 * list of data sets that point back to this session. Save finds or creates the stored session for
 * the current module and stamps it. It then writes the data sets and a report into it, saves it
 * and clears the change flags. The static loaders turn a patient's stored sessions into sessions
 * or journals.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using SELDAVEX.Common.DatabaseInterface;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.Common;
using Common.Data.Helpers;
using Newtonsoft.Json;
using OtoAccess.Dataset;
using System;
using System.Collections.Generic;
using System.Linq;
using ISession = SELDAVEX.Common.DatabaseInterface.ISession;
using IDatabase = SELDAVEX.Common.DatabaseInterface.IDatabase;

namespace OtoAccess.Common
{
    /// <summary>
    /// Only members marked for JSON are serialized; the database links below are excluded.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    class OtoAccessSession : BaseSession
    {
        /// <summary>
        /// Save calls this shared helper to build the report, and an exception from that step only
        /// shows a warning.
        /// </summary>
        [JsonIgnore]
        static public OtoAccessHelper OtoAccessHelper { get; internal set; }

        private ISession m_atlasSession;
        private readonly IDatabase m_database;
        /// <summary>
        /// Each instance starts with a fresh identifier, which the Guid override exposes and lets
        /// derived code replace.
        /// </summary>
        private Guid m_guid = Guid.NewGuid();

        /// <summary>
        /// constructor creating a new session
        /// </summary>
        public OtoAccessSession(ModuleId moduleId, Earside earside = Earside.Both, IClient client = null, ISession session = null)
            : base(moduleId, earside, client)
        {
            // Assigning through the property sets CreationDate from the stored session before Load
            // parses its tests.
            AtlasSession = session;
            Load();
        }

        [JsonIgnore]
        [CloneIgnore]
        public ISession AtlasSession
        {
            get
            {
                return m_atlasSession;
            }
            set
            {
                // The dates are copied only when SetProperty reports that the value changed.
                if (SetProperty(value, ref m_atlasSession))
                {
                    if (m_atlasSession != null)
                    {
                        // Uses the update date, or the creation date when the update date is still
                        // default(DateTime).
                        CreationDate = m_atlasSession.UpdateDate == default(DateTime) ? m_atlasSession.CreateDate : m_atlasSession.UpdateDate;
                    }
                }
            }
        }

        public override Guid Guid
        {
            get { return m_guid; }
            protected set { m_guid = value; }
        }

        [JsonIgnore]
        public override bool IsInDatabase => m_atlasSession != null && m_atlasSession.ModuleId != default(Guid);

        [JsonIgnore]
        [CloneIgnore]
        public override IClient Client
        {
            get { return m_client; }
            set
            {
                SetProperty(value, ref m_client);
                if (AtlasSession == null)
                {
                    m_database?.SelectedPatient?.GetInstance<ISession>();
                }
            }
        }

        public override object Clone()
        {
            // The clone gets no database session, so its own Load yields an empty data set list.
            var clone = new OtoAccessSession(ModuleId, Earside, Client);
            CloneTo(clone);
            return clone;
        }

        public override bool Save(bool asNew = false)
        {
            // A read-only session can only be saved as a new copy.
            if (IsReadOnly && !asNew)
            {
                return false;
            }

            try
            {
                // The flags are captured here so that after the reset, notifications fire only for
                // flags that actually changed.
                var isModified = IsModified;
                var hasNewData = HasNewData;

                // Each module maps to a fixed module GUID, and Rem and Lsm share one. Other
                // modules skip the check and reuse the current database session.
                switch (ModuleId)
                {
                    case ModuleId.Aud:
                        CheckAtlasSession(new Guid("FAB204EE-4F52-4D9C-BEFF-C452E8A3F392"), asNew);
                        break;
                    case ModuleId.Rem:
                    case ModuleId.Lsm:
                        CheckAtlasSession(new Guid("C7293566-CE90-4D57-BB83-F1860704C13E"), asNew);
                        break;
                    case ModuleId.Imp:
                        CheckAtlasSession(new Guid("2B0A6A49-5B06-4E15-9F2D-AFC4E3F144C4"), asNew);
                        break;
                    case ModuleId.Hit:
                        CheckAtlasSession(new Guid("A0AB6810-9B3A-4887-B869-B8841AF77EA7"), asNew);
                        break;
                    case ModuleId.Vo:
                        CheckAtlasSession(new Guid("3140A0C3-6F55-4976-86DC-AB2D9648DFC7"), asNew);
                        break;
                    case ModuleId.VROA:
                        CheckAtlasSession(new Guid("803bef73-52fd-4a16-ba81-27b52cd2ebee"), asNew);
                        break;
                    case ModuleId.Tinnitus:
                        CheckAtlasSession(new Guid("ECFAA1A6-8E29-4F2B-807D-C76BDE949D16"), asNew);
                        break;
                }
                // Writes the data sets into the database session before the report is added and
                // the session is saved.
                DataSetConverter.PopulateAction(this, m_atlasSession);
                try
                {
                    // The report is built from all of the client's sessions for this module. If it
                    // fails, a warning is shown and the data is still saved.
                    m_atlasSession.Report = OtoAccessHelper.CreateReport(m_client.Sessions, ModuleId);
                }
                catch (Exception e)
                {
                    SuiteProps.WarningMessageBox(e.Message);
                }
                m_atlasSession.Save();
                IsModified = HasNewData = false;
                if (isModified != IsModified)
                {
                    OnPropertyChanged(nameof(IsModified));
                }
                if (hasNewData != HasNewData)
                {
                    OnPropertyChanged(nameof(HasNewData));
                }
                return true;
            }
            catch (Exception e)
            {
                // On any failure the error is logged under a timed name and shown, and false is
                // returned with the flags left as they were.
                ErrorLogger.Log(ErrorLogger.TimedName($"{nameof(OtoAccessSession)}.{nameof(Save)}"), e);
                SuiteProps.ErrorMessageBox(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes AtlasSession a database session for the given module GUID. It takes a new instance
        /// from the client's patient when none exists, when asNew is set, or when the module
        /// differs.
        /// </summary>
        private void CheckAtlasSession(Guid moduleId, bool asNew = false)
        {
            // The non-short-circuit | evaluates both operands but gives the same result as ||.
            if (AtlasSession == null | asNew)
            {
                AtlasSession = (Client as OtoAccessClient).OtoAccessPatient?.GetInstance<ISession>();
            }
            // A session bound to another module is not reused. For example, a Rem session saved as
            // Lsm keeps its instance because both use one GUID.
            if (AtlasSession.ModuleId.Equals(moduleId) == false)
            {
                AtlasSession = (Client as OtoAccessClient).OtoAccessPatient?.GetInstance<ISession>();
                AtlasSession.ModuleId = moduleId;
            }
            // Every save through this method stamps the same fixed application id.
            AtlasSession.ApplicationId = new Guid("8734BA7A-9F2C-43DD-A3F2-D1101A9B7DBA");
        }

        protected override bool Load()
        {
            // The lock makes the loaded-flag check and set atomic, so only the first caller goes
            // on to parse.
            lock (this)
            {
                if (m_isLoaded)
                {
                    return false;
                }
                m_isLoaded = true;
                if (m_atlasSession == null)
                {
                    m_dataSets = new List<IDataSet>();
                    return false;
                }
            }
            var isModified = IsModified;
            if (m_atlasSession.Tests.Count() != 0)
            {
                // Only the first stored test is parsed.
                m_dataSets = DataSetConverter.ParseAction(m_atlasSession.Tests.FirstOrDefault())?.ToList();
            }
            if (m_dataSets != null)
            {
                // Null entries are dropped. Each remaining data set is linked back to this
                // session, gets its read-only state and is watched for changes.
                m_dataSets.RemoveAll(d => d == null);
                foreach (var data in m_dataSets)
                {
                    data.Session = this;
                    data.IsReadOnly = IsReadOnly;
                    (data as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += OnDataSetPropertyChanged;
                }
            }
            // Freshly loaded data counts as unmodified, and only a change in IsModified raises a
            // notification.
            HasNewData = false;
            IsModified = false;
            if (isModified != IsModified)
            {
                OnPropertyChanged(nameof(IsModified));
            }
            return true;
        }

        /// <summary>
        /// Adds one session for each stored session of the patient that has a Tests collection.
        /// </summary>
        public static void LoadSessions(AsyncObservableCollection<global::Common.Interfaces.Data.ISession> sessions,
            SELDAVEX.Common.DatabaseInterface.IPatient selectedPatient)
        {
            if (selectedPatient?.Sessions == null)
            {
                return;
            }
            foreach (var atlasSession in selectedPatient.Sessions)
            {
                if (atlasSession?.Tests != null)
                {
                    Earside earside;
                    // The ear side comes from the first test; with no test or an unmatched value
                    // it is Undefined.
                    switch (atlasSession.Tests.FirstOrDefault()?.EarSideId)
                    {
                        case var x when (x == EarSide.Left):
                            earside = Earside.Left;
                            break;
                        case var x when (x == EarSide.Right):
                            earside = Earside.Right;
                            break;
                        case var x when (x == EarSide.Both):
                            earside = Earside.Both;
                            break;
                        default:
                            earside = Earside.Undefined;
                            break;
                    }
                    // The stored module GUID is converted to a ModuleId, and the constructor loads
                    // the data sets at once.
                    var session = new OtoAccessSession(DataSetConverter.GetModuleIdFromGUID(atlasSession.ModuleId), earside, session: atlasSession);
                    if (session != null)
                    {
                        sessions.Add(session);
                    }
                }
            }
        }

        public static void LoadJournals(AsyncObservableCollection<IJournal> journals, SELDAVEX.Common.DatabaseInterface.IPatient selectedPatient)
        {
            // Journals are the stored sessions whose module GUID equals the journal GUID, and each
            // gets a new client for the patient.
            foreach (var session in selectedPatient.Sessions.Where(s => s.ModuleId == OtoAccessJournal.JournalGuid))
            {
                var journal = new OtoAccessJournal(new OtoAccessClient(selectedPatient), session);
                journals.Add(journal);
            }
        }
    }
}
