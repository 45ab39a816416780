/*
 * Entity for one journal entry of a patient: binary journal data tagged with a module id, an
 * active flag, a creation time and an optional update time.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    
    public class Journal
    {
        public int JournalId { get; set; }
        public int PatientId { get; set; }
        public string ModuleId { get; set; }
        public byte[] JournalData { get; set; }
        public bool Active { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
    
        public virtual Patient Patient { get; set; }
    }
}
