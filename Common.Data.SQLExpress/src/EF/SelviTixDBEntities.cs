/*
 * Entity Framework context with one set per mapped table. Each instance opens its own connection
 * from ConnectionStringBuilder.Construct, and SQLExpressSession creates a short-lived instance for
 * each save or load.
 */
namespace Common.Data.SQLExpress.EF
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    
    public class SelviTixDBEntities : DbContext
    {
        public SelviTixDBEntities()
            : base(ConnectionStringBuilder.Construct())
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here means the context works only with a model taken from the mapping
            // metadata named by the connection string, not with one built from these classes by
            // convention.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Clinic> Clinics { get; set; }
        public virtual DbSet<Patient> Patients { get; set; }
        public virtual DbSet<Session> Sessions { get; set; }
        public virtual DbSet<Test> Tests { get; set; }
        public virtual DbSet<TestEar> TestEars { get; set; }
        public virtual DbSet<TestStatu> TestStatus { get; set; }
        public virtual DbSet<Journal> Journals { get; set; }
        public virtual DbSet<Examiner> Examiners { get; set; }
        public virtual DbSet<User> Users { get; set; }

    }
}
