/*
 * Entity for one stored session, with module and application ids, text dates, descriptive and
 * report fields, version numbers and links to a patient and its Test rows. SQLExpressSession
 * inserts this row with patient_id, module_id and createdate set, sets updatedate on later saves,
 * and stores each of its data sets as a child Test.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    using System.Collections.Generic;
    
    public class Session
    {
        public Session()
        {
            this.Tests = new HashSet<Test>();
        }
    
        public int id { get; set; }
        public Nullable<System.Guid> module_id { get; set; }
        public Nullable<System.Guid> application_id { get; set; }
        /// <summary>
        /// SQLExpressSession writes both dates as 14-digit local-time text in the pattern
        /// yyyyMMddHHmmss.
        /// </summary>
        public string createdate { get; set; }
        public string updatedate { get; set; }
        public string sessionname { get; set; }
        public string session_description { get; set; }
        public string session_settings { get; set; }
        public string meta_data { get; set; }
        public Nullable<int> examiner_id { get; set; }
        public Nullable<int> patient_id { get; set; }
        public Nullable<int> major_version { get; set; }
        public Nullable<int> minor_version { get; set; }
        public string exported_to { get; set; }
        public Nullable<int> stage { get; set; }
        public string report { get; set; }
        public string facility { get; set; }
        public string report_path { get; set; }
        public string screenername { get; set; }
        public string image { get; set; }
    
        public virtual Patient Patient { get; set; }
        public virtual ICollection<Test> Tests { get; set; }
    }
}
