/*
 * Holds a journal entry tied to a client and stored as a Journal row keyed by that client's id.
 * Save inserts when JournalID is null and keeps the generated id, otherwise updates the stored
 * row, then clears the modified flags. LoadJournals builds one instance per stored row of a
 * client, suppressing collection notifications while filling, and makes entries not created today
 * read-only.
 */
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using SuppressCollectionNotifications = Seldavex.MvvmTools.Collections.Interfaces.SuppressCollectionNotifications;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Common.Data.SQLExpress
{
    public class SQLExpressJournal : JournalData, IJournal, IBindableRichTextBoxViewModel
    {
        private SQLExpressClient m_client;
        private int? m_journalID = null;
        public SQLExpressJournal() { }
        public SQLExpressJournal(IClient client)
        {
            // The as-cast leaves the client null for other IClient types, whereas the Client
            // setter's hard cast throws for them.
            m_client = client as SQLExpressClient;
        }

        public int? JournalID
        {
            get => m_journalID;
            set => SetProperty(value, ref m_journalID);
        }
        public Guid Guid { get; } = Guid.NewGuid();
        public bool IsInDatabase => m_journalID != null;
        [JsonIgnore]
        [CloneIgnore]
        public IClient Client
        {
            get => m_client;
            set => m_client = (SQLExpressClient)value;
        }
        public void Save()
        {
            using (SelviTixDBEntities db = new SelviTixDBEntities())
            {
                Journal entity = new Journal();
                if (JournalID == null) //insert new
                {
                    MapJournaltoEntity(entity);
                    db.Journals.Add(entity);
                    db.SaveChanges();
                    // JournalId is generated by the database and read back after SaveChanges, so
                    // later saves take the update path.
                    JournalID = entity.JournalId;
                }
                else
                {

                    Journal data = db.Journals.Where(x => x.JournalId == JournalID).First();
                    if (data != null)
                    {
                        try
                        {
                            MapJournaltoEntity(data);
                            db.SaveChanges();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }

            // Reached only after a successful save; an exception leaves both flags as they were.
            HasNewData = IsModified = false;
        }
        private void MapJournaltoEntity(Journal data)
        {
            // The client must already be saved, since ClientId.Value throws when it is null.
            data.PatientId = Client.ClientId.Value;

            // A new entity has JournalId 0 and gets the creation time; an existing row gets
            // UpdatedDate instead.
            if (data.JournalId == 0)
                data.CreatedDate = DateTime.Now;
            else
                data.UpdatedDate = DateTime.Now;

            data.JournalData = TextData;
            // ModuleId is always stored empty.
            data.ModuleId = "";
        }
        public static void LoadJournals(IClient client, AsyncObservableCollection<IJournal> journals)
        {
            using (SelviTixDBEntities db = new SelviTixDBEntities())
            {
                IQueryable<Journal> journalsView = db.Journals.Where(x => x.PatientId == client.ClientId);
                if (journalsView != null)
                {
                    // Notifications stay suppressed until the using block ends, so listeners are
                    // not raised once per added journal.
                    using (new SuppressCollectionNotifications(journals, true))
                    {
                        foreach (Journal data in journalsView)
                        {
                            SQLExpressJournal journal = new SQLExpressJournal(client)
                            {
                                HasNewData = false,
                                JournalID = data.JournalId,
                                CreateDate = data.CreatedDate,
                            };
                            // Only journals created today stay editable.
                            journal.IsReadOnly = journal.CreateDate.Date != DateTime.Today;
                            journal.TextData = data.JournalData;
                            // The flags are cleared again after TextData and IsReadOnly are
                            // assigned, so whatever those setters flag, a freshly loaded entry
                            // starts unmodified.
                            journal.HasNewData = false;
                            journal.IsModified = false;
                            journals.Add(journal);
                        }
                    }
                }
            }
        }
    }
}
