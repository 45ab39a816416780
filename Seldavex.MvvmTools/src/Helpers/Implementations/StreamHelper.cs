using System.IO;
using System.Text;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
   public class StreamHelper
   {
      /// <summary>
      /// Creates a stream reader for the given stream by detecting the stream's encoding.
      /// </summary>
      public static StreamReader CreateStreamReader(Stream stream, bool leaveOpen = false, int bufferSize = 1024)
      {
         var bom = new byte[4];
         // Stream.Read may return fewer than 4 bytes; the remaining bytes stay zero and match no
         // mark except the byte-order checks that need only two. The stream must be seekable
         // because of the reset below.
         stream.Read(bom, 0, 4);

         // Used when no byte-order mark is found. On .NET Core this code page needs a registered
         // provider, but on .NET Framework it is built in.
         Encoding encoding = Encoding.GetEncoding("Windows-1252");
         if ((bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76))
            encoding = Encoding.UTF7;
         else if ((bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf))
            encoding = Encoding.UTF8;
         else if (bom[0] == 0xff && bom[1] == 0xfe)
            encoding = Encoding.Unicode; //UTF-16LE
         else if (bom[0] == 0xfe && bom[1] == 0xff)
            encoding = Encoding.BigEndianUnicode; //UTF-16BE
         else if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff)
            encoding = Encoding.UTF32;

         // Rewinds so the reader sees the mark too; detectEncodingFromByteOrderMarks then skips it
         // and may override the choice.
         stream.Position = 0;

         return new StreamReader(stream, encoding, true, bufferSize, leaveOpen);
      }

      /// <summary>
      /// Converts the given stream to a byte array.
      /// </summary>
      public static byte[] ToByteArray(Stream stream)
      {
         // ToArray copies the whole buffer regardless of Position, while other streams are copied
         // from their current position.
         if (stream is MemoryStream memoryStream)
            return memoryStream.ToArray();

         using (var copy = new MemoryStream())
         {
            stream.CopyTo(copy);
            return copy.ToArray();
         }
      }

      /// <summary>
      /// Makes a stream from a string in UTF-8, unless the encoding type is given.
      /// </summary>
      public static Stream MakeStream(string s, Encoding encoding = null)
      {
         if (s == null)
            s = string.Empty;
         byte[] bytes = encoding is null ? Encoding.UTF8.GetBytes(s) : encoding.GetBytes(s);
         return new MemoryStream(bytes);
      }
   }

   public static class StreamExtensions
   {
      /// <summary>
      /// Provides the ability to append the content of the <paramref name="source"/> into <paramref name="destination"/>.
      /// </summary>
      /// <param name="destination">The target <see cref="Stream"/>.</param>
      /// <param name="source">The source <see cref="Stream"/>.</param>
      public static Stream Append(this Stream destination, Stream source)
      {
         // Writes after existing content and reads the source from its start, so both streams must
         // be seekable.
         destination.Position = destination.Length;
         source.Position      = 0;

         source.CopyTo(destination);

         return destination;
      }

      /// <summary>
      /// Provides the ability to append the content of the <paramref name="bytes"/> into <paramref name="destination"/>.
      /// </summary>
      /// <param name="destination">The target <see cref="Stream"/>.</param>
      /// <param name="bytes">The byte array to append.</param>
      public static Stream Append(this Stream destination, byte[] bytes)
      {
         using (var stream = new MemoryStream(bytes))
         {
            // Writes at the destination's current position, unlike the stream overload.
            stream.CopyTo(destination);
            return destination;
         }
      }

      /// <summary>
      /// Provides the ability to append the <paramref name="text"/> into <paramref name="destination"/>.
      /// </summary>
      /// <param name="destination">The target <see cref="Stream"/>.</param>
      /// <param name="text">The text to append.</param>
      public static Stream Append(this Stream destination, string text)
      {
         // No byte-order mark is written. A null text throws.
         return Append(destination, Encoding.UTF8.GetBytes(text));
      }
   }
}
