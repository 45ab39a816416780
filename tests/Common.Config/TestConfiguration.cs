using Common.SuiteTools;
using ConfigurationNS;

namespace Tests.CommonConfig
{
    /// <summary>
    /// The studio's configuration below a test folder, registered as the program registers it.
    /// </summary>
    internal class TestConfiguration : Configuration
    {
        public TestConfiguration(string companyDataPath) : base(null, "Studio")
        {
            CompanyDataPath = companyDataPath;
            SuiteProps.Configuration = this;
        }
    }
}
