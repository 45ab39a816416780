#pragma warning disable CA1707 // Identifiers should not contain underscores
namespace Hardware.Impedance
{
    using System.Runtime.InteropServices;

    using Hardware.Impedance.VelraVel;

    /// <summary>
    /// Definition of the class LicenseGenerator
    /// </summary>
    public class ImpLicenseGenerator
    {
        /// <summary>
        /// Makes the license.
        /// </summary>
        /// <param name="tympId">The tymp identifier.</param>
        /// <param name="keyDir">The key dir.</param>
        /// <param name="serial">The serial.</param>
        /// <returns><c>true</c> if successful</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool MakeLicense(string tympId, string keyDir, string serial)
        {
            // The 202 and 302 checks are case-sensitive and run before the 102C check. Any
            // identifier that contains "202" or "302" goes to that model even if it also contains
            // "102C".
            if (tympId.Contains("202"))
            {
                return Lorvenia202ImpSource.MakeLicense(keyDir, serial);
            }

            if (tympId.Contains("302"))
            {
                return Lorvenia302ImpSource.MakeLicense(keyDir, serial);
            }

            // Upper-casing makes the 102C match ignore case, so "102c" is accepted as well.
            string uptymp = tympId.ToUpperInvariant();

            string tymp102C = "102C";

            if (uptymp.Contains(tymp102C))
            {
                return Lorvenia102CImpSource.MakeLicense(keyDir, serial);
            }

            // An identifier that matches no known model gets no licence, and the method returns
            // false.
            return false;
        }
    }
}
