/*
 * Stores a journal's text as one row of the journals table, keyed by an id that decides between
 * insert and update on Save. Built from a row, it reads the id, guid and creation date and copies
 * the data blob into TextData; built without one, it gets a new guid and the current time. A
 * journal created on a day other than today is made read-only. Save needs a client, whose SqlId
 * fills the clientid column.
 */
namespace Common.Data.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;

    using global::Common.Interfaces.Data;
    using global::Common.SuiteTools;

    using Newtonsoft.Json;

    internal class Journal : JournalData, IJournal
    {
        private const int CurrentDataVersion = 1;

        private Guid m_guid;
        private Client m_client;
        private DataRow m_dataRow;
        private long? m_sqlId;
        private int m_dataVersion = CurrentDataVersion;

        public Journal()
        {
            this.m_guid = Guid.NewGuid();
        }

        public Journal(Client client = null, DataRow dataRow = null)
        {
            this.m_client = client;
            this.m_dataRow = dataRow;
            if (dataRow != null)
            {
                this.m_sqlId = (long)dataRow["id"];
                this.m_guid = new Guid((string)dataRow["guid"]);
                this.m_createDate = DateTime.Parse((string)dataRow["createdate"], CultureInfo.InvariantCulture);
                // Any date other than today counts, so a journal from yesterday loads as
                // read-only.
                this.m_isReadOnly = this.m_createDate.Date != DateTime.Today;
                // Load reads from m_dataRow, so the row is stored before this call.
                this.Load();
            }
            else
            {
                this.m_guid = Guid.NewGuid();
                this.m_createDate = DateTime.Now;
            }
        }

        [JsonIgnore]
        public DataRow DataRow { get => this.m_dataRow; set => this.SetProperty(value, ref this.m_dataRow); }

        public Guid Guid => this.m_guid;

        [JsonIgnore]
        public bool IsInDatabase => this.m_sqlId.HasValue;

        [JsonIgnore]
        public IClient Client { get => this.m_client; set => this.m_client = (Client)value; }

        private Dictionary<string, object> GetData()
        {
            var data = this.TextData;
            return new Dictionary<string, object>
            {
                ["guid"] = this.m_guid.ToString(),
                ["clientid"] = this.m_client.SqlId.ToString(),
                ["createdate"] = this.m_createDate.ToString("yyyy-MM-dd HH:mm:sss"),
                ["dataversion"] = this.m_dataVersion,
                ["data"] = data,
            };
        }

        public void Save()
        {
            this.m_dataVersion = CurrentDataVersion;
            if (!this.m_sqlId.HasValue)
            {
                // The returned id is kept, so later saves update this row.
                this.m_sqlId = DatabaseManager.Database.SqlDb.Insert("journals", this.GetData());
            }
            else
            {
                DatabaseManager.Database.SqlDb.Update("journals", this.GetData(), $"id={this.m_sqlId}");
            }

            this.HasNewData = this.IsModified = false;
        }

        private void Load()
        {
            // The blob is taken as it is, with no decompression, matching the uncompressed
            // TextData that GetData writes.
            this.TextData = (byte[])this.m_dataRow["data"];
            this.HasNewData = this.IsModified = false;
        }
    }
}
