using System.Security.Cryptography;
using Common.Interfaces.Configuration;
using Common.SuiteTools;
using ConfigurationNS;

namespace Tests.CommonConfig
{
    /// <summary>
    /// The studio's configuration below a test folder, registered as the program registers it.
    /// Mono's AES transforms cannot be used again after a final block (the Windows ones reset
    /// themselves), so each use gets a fresh transform made from the same key.
    /// </summary>
    internal class TestConfiguration : Configuration, IConfiguration
    {
        public TestConfiguration(string companyDataPath) : base(null, "Studio")
        {
            CompanyDataPath = companyDataPath;
            SuiteProps.Configuration = this;
        }

        public new ICryptoTransform EncryptorTransform => SuiteProps.CreateCryptoTransform(DataKey.ToUpperInvariant(), true);
        public new ICryptoTransform DecryptorTransform => SuiteProps.CreateCryptoTransform(DataKey.ToUpperInvariant(), false);
    }
}
