using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Each factory hands the whole stream chain to the returned reader or writer, so disposing
    /// that one object also closes the file or the crypto stream beneath it.
    /// </summary>
    public static class CryptoFileHelper
    {
        /// <summary>
        ///     Создает экземпляр(обертку) StreamReader для заранее открытого потока
        /// </summary>
        /// <param name="stream">Исходный поток</param>
        public static StreamReader CreateStreamReader(Stream stream, ICryptoTransform cryptoTransform)
        {
            // With a transform, the reader decrypts as it reads and byte-order-mark detection runs
            // on the decrypted bytes, not on the raw stream.
            if (cryptoTransform != null)
            {
                return new StreamReader(new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read), true);
            }


            // A null transform gives plain text, so one call site can serve both encrypted and
            // unencrypted files.
            return new StreamReader(stream, true);
        }

        /// <summary>
        ///     Открывает файл с заранее переданные параметрами, и создает для него  экземпляр(обертку) StreamReader
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        public static StreamReader CreateStreamReader(string path, ICryptoTransform cryptoTransform)
        {
            if (cryptoTransform != null)
            {
                // The file stream is opened inside the call, so the caller never holds it directly
                // and can only release it by disposing the reader.
                return new StreamReader(new CryptoStream(new FileStream(path, FileMode.Open, FileAccess.Read),
                    cryptoTransform, CryptoStreamMode.Read), true);
            }

            return new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read), true);
        }

        /// <summary>
        ///     Создает для переданного потока экземпляр(обертку) StreamWriter
        /// </summary>
        /// <param name="stream">Исходный поток</param>
        /// <param name="encoding">Кодировка текста для записи в файл</param>
        /// <param name="leaveOpen">Оставлять ли поток открытым после закрытия StreamWriter</param>
        /// <param name="cryptoTransform">Для шифрования</param>
        public static StreamWriter CreateStreamWriter(Stream stream, ICryptoTransform cryptoTransform,
            Encoding encoding = null, bool leaveOpen = false)
        {
            // Encoding falls back to UTF-8 when null.
            if (cryptoTransform != null)
            {
                // CryptoStream writes its final block only when it is flushed or closed, so the
                // writer must be disposed or the encrypted output comes out short; leaveOpen here
                // governs the underlying stream.
                return new StreamWriter(new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Write, leaveOpen),
                    encoding ?? Encoding.UTF8);
            }

            return new StreamWriter(stream, encoding ?? Encoding.UTF8, 4096, leaveOpen);
        }

        /// <summary>
        ///     Создает для файла с переданными параметрами экземпляр(обертку) StreamWriter
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="encoding">Кодировка текста для записи в файл</param>
        /// <param name="fileOptions">Опции доступа к файлу</param>
        /// <param name="cryptoTransform">Для шифрования/дешифрования</param>
        public static StreamWriter CreateStreamWriter(string path, ICryptoTransform cryptoTransform,
            Encoding encoding = null,
            FileOptions fileOptions = FileOptions.None)
        {
            // FileMode.Create truncates an existing file, and FileShare.None keeps other readers
            // out until the writer is disposed.
            if (cryptoTransform != null)
            {
                return new StreamWriter(
                    new CryptoStream(
                        new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, fileOptions),
                        cryptoTransform, CryptoStreamMode.Write), encoding ?? Encoding.UTF8);
            }

            return new StreamWriter(
                new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, fileOptions),
                encoding ?? Encoding.UTF8);
        }
    }
}
