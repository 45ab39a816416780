namespace Common.Data.Common
{
    /// <summary>
    /// A client of the local SQLite database; its sessions and journals refer to it by its row id
    /// in the "clients" table.
    /// </summary>
    internal class Client : SimpleClient
    {
        public long? SqlId { get; set; }
    }
}
