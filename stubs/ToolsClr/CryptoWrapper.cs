// Stand-in for ToolsClr.CryptoWrapper, outside code no registry serves. The real class encrypts and
// decrypts the licence key files of the impedance devices; that cipher cannot be had here, so both
// calls refuse: no key can be made, and every key check fails.
using System;
using System.IO;

namespace ToolsClr
{
    public class CryptoWrapper
    {
        /// <summary>
        /// Would decrypt the stream in place from its position on, with the given key: always refuses.
        /// </summary>
        public void Decrypt(string key, Stream data)
        {
            throw new NotSupportedException("The licence cipher is not available.");
        }

        /// <summary>
        /// Would encrypt the buffer in place from offset on, with the given key: always refuses.
        /// </summary>
        public void Encrypt(string key, byte[] data, int offset)
        {
            throw new NotSupportedException("The licence cipher is not available.");
        }
    }
}
