/*
 * Keeps a journal entry in an Atlas database session. When a client is given, the constructor
 * calls Load, which reads the first test's bytes into TextData and takes the session's creation
 * date. Save stores the text through DataSetConverter.PopulateAction. If the journal has no
 * session yet, Save first makes one from the client's patient, tagged with a fixed application id
 * and JournalGuid as module id.
 */
using Common.Data.Common;
using Common.Interfaces.Data;
using System;
using System.Linq;

namespace OtoAccess.Common
{
    class OtoAccessJournal : JournalData, IJournal, IBackupable
    {
        OtoAccessClient m_client;
        SELDAVEX.Common.DatabaseInterface.ISession m_journalSession;

        public OtoAccessJournal()
        {
        }

        public OtoAccessJournal(OtoAccessClient client = null, SELDAVEX.Common.DatabaseInterface.ISession journalSession = null)
        {
            m_client = client;
            m_journalSession = journalSession;
            if (client != null)
            {
                // Load does nothing without a session or a first test with data, so a journal
                // built with a client but no session starts empty.
                Load();
            }
            // Both flags are cleared after Load, so filling in the stored text does not count as a
            // change or as new data.
            HasNewData = IsModified = false;
        }

        [Newtonsoft.Json.JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public IClient Client { get => m_client; set => m_client = (OtoAccessClient)value; }
        

        internal static readonly Guid JournalGuid = new Guid("0A2CD282-B93D-4EEA-A431-5F664A4BABAC");

        public Guid Guid => new Guid();

        public bool IsInDatabase => true;

        /// <summary>
        /// Saves the journal data to the selected journal in the database
        /// </summary>
        public void Save()
        {
            if (m_journalSession == null)
            {
                // Save needs Client set to an OtoAccessClient with a patient, because the session
                // it returns is used directly on the next line.
                var testSession = (Client as OtoAccessClient).OtoAccessPatient?.GetInstance<SELDAVEX.Common.DatabaseInterface.ISession>();
                testSession.ApplicationId = new Guid("8734BA7A-9F2C-43DD-A3F2-D1101A9B7DBA");
                testSession.ModuleId = JournalGuid;
                Dataset.DataSetConverter.PopulateAction(this, testSession);
                testSession.Save(true);
                // Keeping the new session means later Save calls update this same session instead
                // of creating another one.
                m_journalSession = testSession;
            }
            else
            {
                Dataset.DataSetConverter.PopulateAction(this, m_journalSession);
                m_journalSession.Save(true);
            }
        }

        /// <summary>
        /// Loads the journal text from the journal session
        /// </summary>
        void Load()
        {
            var test = m_journalSession?.Tests?.FirstOrDefault();
            if (test?.Data != null)
            {
                TextData = test.Data;
                CreateDate = m_journalSession.CreateDate;
				// Only an entry created today stays editable; one created yesterday loads as
				// read-only.
				IsReadOnly = m_createDate.Date != DateTime.Today;
			}
		}

    }
}
