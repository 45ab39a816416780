// Stand-in for ZALNERO.Common.Compress (assembly ZALNERO.Common), outside code no registry serves.
// Written from its callers: data is compressed for real (System.IO.Compression) behind a short
// header that tells compressed data from plain data and names the method.
using System;
using System.IO;
using System.IO.Compression;

namespace ZALNERO.Common.Compress
{
    /// <summary>The compression methods a header can name.</summary>
    public enum CompressionMethod : byte
    {
        GZip = 1,
    }

    /// <summary>Compresses one stream into another and back.</summary>
    public interface ICompressor
    {
        CompressionMethod Method { get; }

        void Compress(Stream source, Stream destination);

        void Decompress(Stream source, Stream destination);
    }

    /// <summary>GZip compression.</summary>
    internal class GZipCompressor : ICompressor
    {
        public CompressionMethod Method => CompressionMethod.GZip;

        public void Compress(Stream source, Stream destination)
        {
            using (var gzip = new GZipStream(destination, CompressionMode.Compress, true))
            {
                source.CopyTo(gzip);
            }
        }

        public void Decompress(Stream source, Stream destination)
        {
            using (var gzip = new GZipStream(source, CompressionMode.Decompress, true))
            {
                gzip.CopyTo(destination);
            }
        }
    }

    /// <summary>
    /// Hands out compressors and writes/reads the header (4 magic bytes, then the method) in front
    /// of compressed data.
    /// </summary>
    public static class CompressorFactory
    {
        private static readonly byte[] Magic = { 0x5A, 0x43, 0x4D, 0x50 };

        public static ICompressor GetCompressor(CompressionMethod method)
        {
            switch (method)
            {
                case CompressionMethod.GZip:
                    return new GZipCompressor();
                default:
                    throw new NotSupportedException("Compression method " + method + " is not supported.");
            }
        }

        /// <summary>True when the stream starts with a compression header; the position is kept.</summary>
        public static bool IsCompressed(Stream stream)
        {
            var position = stream.Position;
            try
            {
                return ReadHeader(stream) != null;
            }
            finally
            {
                stream.Position = position;
            }
        }

        public static void CompressWithHeader(Stream source, Stream destination, ICompressor compressor)
        {
            destination.Write(Magic, 0, Magic.Length);
            destination.WriteByte((byte)compressor.Method);
            compressor.Compress(source, destination);
        }

        public static void DecompressWithHeader(Stream source, Stream destination, ICompressor compressor)
        {
            var method = ReadHeader(source);
            if (method == null)
            {
                throw new InvalidDataException("The data has no compression header.");
            }

            if (method != compressor.Method)
            {
                throw new InvalidDataException("The data was compressed with " + method + ", not " + compressor.Method + ".");
            }

            compressor.Decompress(source, destination);
        }

        private static CompressionMethod? ReadHeader(Stream stream)
        {
            var header = new byte[Magic.Length + 1];
            var read = 0;
            int n;
            while (read < header.Length && (n = stream.Read(header, read, header.Length - read)) > 0)
            {
                read += n;
            }

            if (read < header.Length)
            {
                return null;
            }

            for (var i = 0; i < Magic.Length; i++)
            {
                if (header[i] != Magic[i])
                {
                    return null;
                }
            }

            return (CompressionMethod)header[Magic.Length];
        }
    }
}
