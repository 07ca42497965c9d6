/*
 * Opens a zip archive lazily and exposes its entries as IZipEntry objects that decode with the
 * native inflater. The archive stream is opened from Name on first use, or wraps a stream given to
 * Read. The Ionic library parses the directory from that stream. Each entry gets the same stream
 * plus its data offset, read from a non-public Ionic property that the static constructor finds by
 * reflection once. ExtractAll walks the entries in order and raises ExtractProgress events around
 * each one, and after Dispose the lazy properties log a stack trace and return null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using Ionic.Zip;

namespace EvdaFen.IO.Compression.TinyInflater
{
    public sealed class ZipFile : IZipFile, IDisposable
    {
        private Stream _ZipStream;
        private Ionic.Zip.ZipFile _ZLibZipFile;
        private IZipEntry[] _Entries;

        static ZipFile()
        {
            InitInflateMethod();
        }

        public ZipFile(string fileName)
        {
            Name = fileName;
        }

        private static MethodInfo fileDataPositionGetter;

        /// <summary>
        /// Looks up the non-public FileDataPosition getter. If the property or its getter cannot be
        /// obtained, the field stays null, and building entries fails when the getter is invoked.
        /// </summary>
        private static void InitInflateMethod()
        {
            var prop = typeof(Ionic.Zip.ZipEntry).GetProperty("FileDataPosition", BindingFlags.NonPublic | BindingFlags.Instance); // NonPublic, internal, protected -> private 
            if (prop == null)
            {
                return;
            }
            fileDataPositionGetter = null;
            try
            {
                fileDataPositionGetter = prop.GetGetMethod(true); // For no public methods to be obtained, set nonPublic true. and it needs to be JIT-compiled. not AOT 
            }
            catch (SecurityException)
            {
            }
            if (fileDataPositionGetter == null)
            {
                return;
            }
        }

        public static ZipFile Read(string fileName)
        {
            return Read(fileName, null);
        }

        /// <summary>
        /// With no stream given, the archive is opened from fileName on first access; nothing is
        /// read here.
        /// </summary>
        public static ZipFile Read(string fileName, Stream zipStream)
        {
            ZipFile zf = new ZipFile(fileName);
            if (zipStream != null)
                zf._ZipStream = new KeepOpenStream(zipStream);
            return zf;
        }

        private Stream ZipStream
        {
            get
            {
                if (disposed)
                {
                    EvdaFenDebugTrace.Error("ZipStream after disposed {0}", new StackTrace().ToString());
                    return null;
                }
                // BufferSize only takes effect if it is set before the first access. Zero or a
                // negative value falls back to 32 KB.
                if (_ZipStream == null)
                    _ZipStream = new FileStream(Name, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize <= 0 ? 32 * 1024 : BufferSize);
                return _ZipStream;
            }
        }

        private Ionic.Zip.ZipFile ZLibZipFile
        {
            get
            {
                if (disposed)
                {
                    EvdaFenDebugTrace.Error("ZLibZipFile after disposed {0}", new StackTrace().ToString());
                    return null;
                }
                // The archive directory is parsed here on first access, reusing ZipStream.
                if (_ZLibZipFile == null)
                    _ZLibZipFile = Ionic.Zip.ZipFile.Read(ZipStream);
                return _ZLibZipFile;
            }
        }

        public string Name { get; set; }
        public int BufferSize { get; set; }

        public ICollection<IZipEntry> Entries
        {
            get
            {
                if (disposed)
                {
                    EvdaFenDebugTrace.Error("Entries after disposed {0}", new StackTrace().ToString());
                    return null;
                }
                // Built once and cached as an array, so the count and order stay fixed for
                // ExtractAll.
                if (_Entries == null)
                {
                    _Entries = ZLibZipFile.Entries.Select(x => (IZipEntry)new ZipEntry(ZipStream, x, fileDataPositionGetter)).ToArray(); // with FileDataPosition
                }
                return _Entries;
            }
        }

        public event EventHandler<ExtractProgressEventArgs> ExtractProgress;

        public void ExtractAll(string basePath)
        {
            if (disposed)
            {
                EvdaFenDebugTrace.Error("ExtractAll after disposed {0}", new StackTrace().ToString());
                return;
            }

            OnBeforeExtractAll();

            int count = Entries.Count;
            int n = 0;
            bool canceled = false;
            foreach (var z in Entries)
            {
                // Cancel is checked only after the entry is extracted, so a cancel from the
                // before-event still lets that entry be written. With three entries and a cancel
                // before the second, two are extracted and the after-all event still fires.
                canceled |= !OnBeforeExtractEntry(count, n);

                // An exception from an entry leaves the loop without raising the after-all event.
                z.Extract(basePath);
                n++;

                // EntriesExtracted is 0 before the first entry and 1 after it.
                canceled |= !OnAfterExtractEntry(count, n);

                if (canceled) break;
            }
            OnAfterExtractAll();
        }

        private void OnBeforeExtractAll()
        {
            var eh = ExtractProgress;
            if (eh != null) eh(this, new ExtractProgressEventArgs { EventType = ZipProgressEventType.Extracting_BeforeExtractAll });
        }

        private void OnAfterExtractAll()
        {
            var eh = ExtractProgress;
            if (eh != null) eh(this, new ExtractProgressEventArgs { EventType = ZipProgressEventType.Extracting_AfterExtractAll });
        }

        /// <summary>
        /// Returns false when a handler set Cancel. With no handlers attached, extraction is never
        /// canceled.
        /// </summary>
        private bool OnBeforeExtractEntry(int count, int n)
        {
            var eh = ExtractProgress;
            if (eh != null)
            {
                var arg = new ExtractProgressEventArgs
                {
                    EventType = ZipProgressEventType.Extracting_BeforeExtractEntry,
                    EntriesExtracted = n,
                    EntriesTotal = count,
                };
                eh(this, arg);
                if (arg.Cancel) return false;
            }
            return true;
        }

        private bool OnAfterExtractEntry(int count, int n)
        {
            var eh = ExtractProgress;
            if (eh != null)
            {
                var arg = new ExtractProgressEventArgs
                {
                    EventType = ZipProgressEventType.Extracting_AfterExtractEntry,
                    EntriesExtracted = n,
                    EntriesTotal = count,
                };
                eh(this, arg);
                if (arg.Cancel) return false;
            }
            return true;
        }

        private bool disposed;

        ~ZipFile()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Closing the shared stream ends every reader opened from the entries. The finalizer path
        /// only sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;

            if (disposing)
            {
                // Free managed objects here.
                if (_ZLibZipFile != null)
                {
                    _ZLibZipFile.Dispose();
                    _ZLibZipFile = null;
                }
                if (_ZipStream != null)
                {
                    _ZipStream.Close();
                    _ZipStream = null;
                }
            }
            // Free unmanaged objects here.
        }
    }
}
