/*
 * Describes one archive member read through the Ionic library and extracts it with its own reader.
 * The constructor copies the entry metadata and, through the reflected getter, the offset of the
 * entry's data in the archive stream. OpenReader seeks that shared stream to the offset and wraps
 * it so only this entry's bytes are read. Extract(Stream) copies from that reader, and
 * Extract(string) adds path checks, directory creation and cleanup on failure.
 */
using System;
using System.IO;
using System.Reflection;
using Ionic.Zip;

namespace EvdaFen.IO.Compression.TinyInflater
{
    public class ZipEntry : IZipEntry
    {
        private Stream ZipStream { get; set; }
        private long DataOffset { get; set; }

        public string FileName { get; set; }
        public bool IsDirectory { get; set; }
        public CompressionMethod CompressionMethod { get; set; }
        public long CompressedSize { get; set; }
        public long UncompressedSize { get; set; }

        public ZipEntry(Stream zipStream, Ionic.Zip.ZipEntry zipEntry, MethodInfo fileDataPositionGetter)
        {
            ZipStream = zipStream;
            // Throws if the getter is null, so the reflection lookup in ZipFile has to have
            // succeeded.
            DataOffset = (long)fileDataPositionGetter.Invoke(zipEntry, null);
            FileName = zipEntry.FileName;
            IsDirectory = zipEntry.IsDirectory;
            CompressionMethod = (CompressionMethod)zipEntry.CompressionMethod;
            CompressedSize = zipEntry.CompressedSize;
            UncompressedSize = zipEntry.UncompressedSize;
        }

        public void Extract(string baseDirectory)
        {
            string outputFileName = null;
            try
            {
                // A true result means a directory entry whose folder now exists, so there is no
                // file to write.
                if (ValidateOutput(baseDirectory, out outputFileName))
                    return;

                var dir = Path.GetDirectoryName(outputFileName);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // An existing file is removed first. Its read-only attribute is cleared beforehand
                // because File.Delete refuses read-only files.
                if (File.Exists(outputFileName))
                {
                    if ((File.GetAttributes(outputFileName) & FileAttributes.ReadOnly) > 0)
                    {
                        File.SetAttributes(outputFileName, FileAttributes.Normal);
                    }
                    File.Delete(outputFileName);
                }
                using (var stream = new FileStream(outputFileName, FileMode.CreateNew))
                {
                    Extract(stream);
                }
            }
            catch (Exception ex)
            {
                // outputFileName is still null when the path check threw, so in that case nothing
                // is deleted. Otherwise a partly written output file is removed, and the original
                // exception is rethrown.
                EvdaFenDebugTrace.Error("ZipEntry {0}:{1}", FileName, ex.ToString());

                if (outputFileName != null && File.Exists(outputFileName))
                {
                    try
                    {
                        File.Delete(outputFileName);
                    }
                    catch (Exception)
                    {
                    }
                }
                throw;
            }
        }

        private bool ValidateOutput(string baseDirectory, out string outputFileName)
        {
            string name = FileName;
            // A leading slash is dropped because Path.Combine would otherwise return the rooted
            // name alone and ignore baseDirectory.
            if (name.StartsWith("/"))
                name = FileName.Substring(1);
            string combined = Path.Combine(baseDirectory, name);

            if (!IsInsideDirectory(baseDirectory, combined))
                throw new IOException("Entry is outside of the target directory: " + FileName);
            outputFileName = combined;

            if (IsDirectory || FileName.EndsWith("/"))
            {
                if (!Directory.Exists(outputFileName))
                {
                    Directory.CreateDirectory(outputFileName);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: base "/data/out" and path "/data/out/../x" resolve to "/data/out/" and
        /// "/data/x", which fails the prefix test. The appended separator keeps "/data/outside"
        /// from matching, and the base directory itself passes through the second test. The
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            return full.StartsWith(baseFull, StringComparison.Ordinal)
                || (full + Path.DirectorySeparatorChar) == baseFull;
        }

        public void Extract(Stream stream)
        {
            using (Stream s = OpenReader())
            {
                byte[] buffer = new byte[32 * 1024];
                long size = 0;
                {
                    var remaining = UncompressedSize;
                    // Copies until UncompressedSize bytes are written or the reader returns 0.
                    // With 70000 bytes, the reads ask for 32768, 32768 and 4464.
                    while (remaining > 0)
                    {
                        int len = (remaining <= buffer.Length) ? (int)remaining : buffer.Length;
                        int n = s.Read(buffer, 0, len);
                        stream.Write(buffer, 0, n);
                        remaining -= n;
                        size += n;

                        if (n == 0) break;
                    }
                }
            }
        }

        /// <summary>
        /// Every entry shares the archive stream and this seek moves it, so only one reader should
        /// be read at a time. Stored entries are limited to UncompressedSize bytes. Every other
        /// method is decoded as raw deflate, capped at CompressedSize bytes of input, with native
        /// logging off.
        /// </summary>
        public Stream OpenReader()
        {
            ZipStream.Seek(DataOffset, SeekOrigin.Begin);
            Stream unencrypted;

            switch (CompressionMethod)
            {
                case CompressionMethod.None:
                    unencrypted = new LimitedStream(ZipStream, UncompressedSize);
                    break;
                default:
                    unencrypted = new InflaterInputStream(ZipStream, CompressedSize, UncompressedSize, true, false);
                    break;
            }

            return unencrypted;
        }
    }
}
