/*
 * Describes one zip entry: its name, directory flag, compression method and sizes. It can be
 * extracted to a folder or a stream, or opened as a readable stream.
 */
using System.IO;

namespace EvdaFen.IO.Compression
{
    public enum CompressionMethod
    {
        None = 0,
        /// <summary>
        /// Matches the zip method codes, where 0 is stored and 8 is deflate.
        /// </summary>
        Deflate = 8,
    }

    public enum InflateMethod
    {
        ZLib,
        TinyInflater,
    }

    public interface IZipEntry
    {
        string FileName { get; }
        bool IsDirectory { get; }
        CompressionMethod CompressionMethod { get; }
        long CompressedSize { get; }
        long UncompressedSize { get; }
        void Extract(string baseDirectory);
        void Extract(Stream stream);
        Stream OpenReader();
    }
}
