/*
 * Tests for the tympanometer package: its enumerator offers three source creators in a fixed
 * order, and its licence generator writes no key for any model.
 */
using System.IO;
using System.Linq;
using Hardware.Impedance;
using Hardware.Impedance.VelraVel;
using Xunit;

namespace Tests.Impedance
{
    public class ImpedanceTests
    {
        [Fact]
        public void EnumeratorOffersTheThreeTympanometersInOrder()
        {
            var creators = new ImpSourceEnumerator().ImpSources;

            Assert.Equal(new[] { "Lorvenia 202", "Lorvenia 302", "Lorvenia 102C" }, creators.Select(c => c.Name));
            // Each creator builds a source carrying the creator's own name.
            Assert.All(creators, c => Assert.Equal(c.Name, c.CreateImpSource().Name));
        }

        [Fact]
        public void NoLicenceKeyIsMadeForAnyModel()
        {
            var keyDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(keyDir);
            try
            {
                // The list includes a lower-cased model name and an unknown name. Every call
                // returns false, and the folder stays empty because no key file is written.
                foreach (var tymp in new[] { "Lorvenia 202", "Lorvenia 302", "lorvenia 102c", "Other" })
                    Assert.False(ImpLicenseGenerator.MakeLicense(tymp, Path.Combine(keyDir, "key"), "12345"));
                Assert.Empty(Directory.GetFiles(keyDir));
            }
            finally
            {
                // The random temporary folder is removed in finally, so it is deleted even when an
                // assertion fails.
                Directory.Delete(keyDir, true);
            }
        }
    }
}
