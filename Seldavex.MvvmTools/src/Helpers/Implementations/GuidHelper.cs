using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Helper class to generate GUIDs.
    /// </summary>
    public static class GuidHelper
    {
        /// <summary>
        /// Generate a Guid based on a SHA1 Hash.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static Guid FromSHA1(String text)
        {
            using (var sha1 = SHA1.Create())
            {
                // A SHA-1 hash is 20 bytes and the Guid constructor needs exactly 16, so the last
                // 4 bytes are dropped. The result is stable for the same text.
                var guidBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(text)).Take(16).ToArray();
                return new Guid(guidBytes);
            }
        }

        /// <summary>
        /// Generate a guid based on MD5 hash.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static Guid FromMD5(String text)
        {
            using (var md5 = MD5.Create())
            {
                byte[] computedHash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                // An MD5 hash is exactly 16 bytes, so it fills the Guid with no trimming. A null
                // text throws before hashing.
                return new Guid(computedHash);
            }
        }
    }
}
