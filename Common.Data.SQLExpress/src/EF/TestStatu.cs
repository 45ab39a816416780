/*
 * Lookup entity that names a test status, together with the Test rows that reference it through
 * TestStatusId.
 */
namespace Common.Data.SQLExpress.EF
{
    using System.Collections.Generic;
    
    public class TestStatu
    {
        public TestStatu()
        {
            this.Tests = new HashSet<Test>();
        }
    
        public int Id { get; set; }
        public string Status { get; set; }
    
        public virtual ICollection<Test> Tests { get; set; }
    }
}
