/*
 * Represents a client stored in the local SQLite database, hiding the base client's session and
 * journal lists and its persistence calls with its own. The Add methods skip items already
 * present. Save, Load and RemoveFromDatabase pass on to the Database that DatabaseManager holds;
 * when that is not a Database they return false or do nothing. Because these members hide rather
 * than override, calls made through a SimpleClient reference reach the base versions.
 */
using Common.Interfaces.Data;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Common
{
    /// <summary>
    /// A client of the local SQLite database; its sessions and journals refer to it by its row id
    /// in the "clients" table.
    /// </summary>
    internal class Client : SimpleClient, IClient
    {
        /// <summary>
        /// Null until the client's row is inserted into the clients table; Database sets it on
        /// insert and clears it on removal.
        /// </summary>
        public long? SqlId { get; set; }

        /// <summary>
        /// Left out of the JSON, so the stored client data holds no sessions; Load refills this
        /// list from the sessions table.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public new IObservableCollection<ISession> Sessions { get; } = new AsyncObservableCollection<ISession>();

        [JsonIgnore]
        [CloneIgnore]
        public new IObservableCollection<IJournal> Journals { get; } = new AsyncObservableCollection<IJournal>();

        public new void Add(ISession session)
        {
            if (!Sessions.Contains(session))
                Sessions.Add(session);
        }

        public new void Remove(ISession session) => Sessions.Remove(session);

        public new void Add(IJournal journal)
        {
            if (!Journals.Contains(journal))
                Journals.Add(journal);
        }

        public new void Remove(IJournal journal) => Journals.Remove(journal);

        public new bool Save() => (DatabaseManager.Database as Database)?.SaveClient(this) ?? false;

        public new bool Load() => (DatabaseManager.Database as Database)?.LoadClient(this) ?? false;

        public new void RemoveFromDatabase() => (DatabaseManager.Database as Database)?.RemoveClient(this);
    }
}
