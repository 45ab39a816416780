// Stand-in for ZALNERO.Atlas.Adapter.DataService (assembly ZALNERO.Atlas), outside code no registry
// serves: the client of the Atlas data service, on the framework's own DataServiceContext, and its
// rows with the columns their callers use. The data service itself is not rebuilt.
using System;
using System.Data.Services.Client;
using System.Data.Services.Common;

namespace ZALNERO.Atlas.Adapter.DataService
{
    public class AtlasEntities : DataServiceContext
    {
        public AtlasEntities(Uri serviceRoot) : base(serviceRoot)
        {
        }

        public DataServiceQuery<Patient> Patient => CreateQuery<Patient>("Patient");

        public DataServiceQuery<Session> Session => CreateQuery<Session>("Session");

        public DataServiceQuery<Test> Test => CreateQuery<Test>("Test");

        public void AddToSession(Session session) => AddObject("Session", session);

        public void AddToTest(Test test) => AddObject("Test", test);
    }

    [DataServiceKey("Id")]
    public class Examiner
    {
        public int Id { get; set; }

        public Guid? UniqueId { get; set; }

        public string Name { get; set; }
    }

    [DataServiceKey("Id")]
    public class Patient
    {
        public int Id { get; set; }

        public Guid? UniqueId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public string Gender { get; set; }

        public string BirthDate { get; set; }

        public string SocialSecurityNumber { get; set; }

        public string CreateDate { get; set; }

        public string UpdateDate { get; set; }

        public bool? Active { get; set; }

        public string Physician { get; set; }

        public string Remarks { get; set; }

        public string Address { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string ZipCode { get; set; }

        public string State { get; set; }

        public string Country { get; set; }

        public int? CountryId { get; set; }

        public string Phone { get; set; }

        public string Mobile { get; set; }

        public string Email { get; set; }
    }

    [DataServiceKey("Id")]
    public class Session
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Report { get; set; }

        public string ReportPath { get; set; }

        public string Facility { get; set; }

        public string ScreenerName { get; set; }

        public Guid? ModuleId { get; set; }

        public Guid? ApplicationId { get; set; }

        public string CreateDate { get; set; }

        public string UpdateDate { get; set; }

        public string Image { get; set; }

        public int? MajorVersion { get; set; }

        public int? MinorVersion { get; set; }

        public string MetaData { get; set; }

        public string Settings { get; set; }

        public int ExaminerId { get; set; }

        public Examiner Examiner { get; set; }

        public int PatientId { get; set; }

        public Patient Patient { get; set; }
    }

    [DataServiceKey("Id")]
    public class Test
    {
        public int Id { get; set; }

        public int SessionId { get; set; }

        public Session Session { get; set; }

        public string TestName { get; set; }

        public string TestSettings { get; set; }

        public byte[] TestData { get; set; }

        public string TestDataPublic { get; set; }

        public string Image { get; set; }

        public int? TestStatusId { get; set; }

        public string PathologyInfo { get; set; }

        public int? EarSideId { get; set; }

        public int? TestEar { get; set; }
    }
}
