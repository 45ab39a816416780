/*
 * Entity for one data set of a session. TestData holds the compressed JSON written by
 * SQLExpressSession, Testname holds the TestId name used to match the row and parse it back, and
 * EarSideId holds the session's earside.
 */
namespace Common.Data.SQLExpress.EF
{
    using System;
    
    public class Test
    {
        public int id { get; set; }
        public int SessionId { get; set; }
        public string TestSettings { get; set; }
        public byte[] TestData { get; set; }
        public string TestDataPublic { get; set; }
        public string Image { get; set; }
        public Nullable<int> TestStatusId { get; set; }
        public string Testname { get; set; }
        public string PathologyInfo { get; set; }
        public Nullable<int> EarSideId { get; set; }
    
        public virtual Session Session { get; set; }
        public virtual TestEar TestEar { get; set; }
        public virtual TestStatu TestStatu { get; set; }
    }
}
