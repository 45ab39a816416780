/*
 * Lookup entity that names an ear side, together with the Test rows that reference it through
 * EarSideId.
 */
namespace Common.Data.SQLExpress.EF
{
    using System.Collections.Generic;
    
    public class TestEar
    {
        public TestEar()
        {
            this.Tests = new HashSet<Test>();
        }
    
        public int Id { get; set; }
        public string EarSide { get; set; }
    
        public virtual ICollection<Test> Tests { get; set; }
    }
}
