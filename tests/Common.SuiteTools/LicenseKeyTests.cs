/*
 * Checks that LicenseKey refuses a licence in three cases: the file is missing, the file was
 * encrypted under another password, or no licence is found for a feature key. A refusal must leave
 * the out values null. LicenseKey keeps state between calls, so both the constructor and Dispose
 * call Reset. Dispose also unregisters the configuration and deletes the test's folder.
 */
using System;
using System.IO;
using System.Text;
using Common.Interfaces.Configuration;
using Common.SuiteTools;
using Xunit;

namespace Tests.CommonSuiteTools
{
    [Collection(SuiteToolsCollection.Name)]
    public class LicenseKeyTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "SuiteToolsLicense_" + Guid.NewGuid().ToString("N"));

        public LicenseKeyTests()
        {
            Directory.CreateDirectory(m_dir);
            // Reset runs before each test, so a refusal kept by an earlier test cannot decide this
            // one.
            LicenseKey.Reset();
        }

        public void Dispose()
        {
            LicenseKey.Reset();
            SuiteProps.UnRegister<IConfiguration>();
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void MissingLicenceFileIsRefused()
        {
            // The overload with two out values also reports the time left, and both stay null for
            // an absent file.
            Assert.False(LicenseKey.CheckLicense("password", Path.Combine(m_dir, "missing.lic"), out var data, out var timeLeft));
            Assert.Null(data);
            Assert.Null(timeLeft);
        }

        [Fact]
        public void FileUnderAnotherPasswordIsRefused()
        {
            var path = Path.Combine(m_dir, "wrong.lic");
            // The file really is encrypted, but with a transform built from a different password,
            // so reading it under "password" fails.
            File.WriteAllBytes(path, SuiteProps.EncryptBytes(Encoding.UTF8.GetBytes("not a licence"), SuiteProps.CreateCryptoTransform("another password", true)));

            Assert.False(LicenseKey.CheckLicense("password", path, out var data));
            Assert.Null(data);
            // The refusal is kept: asking again gives the same answer.
            Assert.False(LicenseKey.CheckLicense("password", path));
        }

        [Fact]
        public void LicenceKeyWithoutLicenceFileIsRefused()
        {
            var configuration = new FakeConfiguration(m_dir);
            // A .lic file is present in the company folder, but its content is no licence, so the
            // feature still finds none.
            Directory.CreateDirectory(configuration.CompanyDataPath);
            File.WriteAllText(Path.Combine(configuration.CompanyDataPath, "other.lic"), "not a licence");
            // Registered in the SuiteProps service registry instead of set as
            // SuiteProps.Configuration; Dispose unregisters it.
            SuiteProps.Register<IConfiguration>(configuration);

            Assert.False(LicenseKey.CheckLicenseKey("Feature", out var data));
            Assert.Null(data);
        }
    }
}
