/*
 * Adapts an Ionic.Zip archive to the IZipFile interface. Read opens the archive, and each member
 * forwards to the wrapped Ionic object. Entries are wrapped in ZipEntry adapters, and extraction
 * progress events are converted to ExtractProgressEventArgs. Disposing this object disposes the
 * wrapped archive.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using IonicZipFile = Ionic.Zip.ZipFile;

namespace EvdaFen.IO.Compression.IonicAdapter
{
    public class ZipFile : IZipFile, IDisposable
    {
        public ZipFile(IonicZipFile zipFile)
        {
            this.ZLibZipFile = zipFile;
        }

        private IonicZipFile ZLibZipFile
        {
            get;
            set;
        }

        public static ZipFile Read(String fileName)
        {
            return Read(fileName, null);
        }

        /// <summary>
        /// When zipStream is non-null it wins and fileName is ignored; Read(fileName) passes null
        /// so the archive is read from the named file.
        /// </summary>
        public static ZipFile Read(String fileName, System.IO.Stream zipStream)
        {
            if (zipStream != null)
            {
                return new ZipFile(IonicZipFile.Read(zipStream));
            }
            else
            {
                return new ZipFile(IonicZipFile.Read(fileName));
            }
        }

        #region IZipFile Members

        public String Name
        {
            get { return this.ZLibZipFile.Name; }
        }

        public int BufferSize
        {
            get
            {
                return this.ZLibZipFile.BufferSize;
            }
            set
            {
                this.ZLibZipFile.BufferSize = value;
            }
        }

        private IZipEntry[] _Entries;
        public ICollection<IZipEntry> Entries
        {
            get 
            {
                // The entries are wrapped on first access and the array is reused, so later calls
                // return the same ZipEntry objects.
                if (_Entries == null)
                {
                    _Entries = ZLibZipFile.Entries.Select(x => new ZipEntry(x)).ToArray();
                }

                return _Entries;
            }
        }

        public event EventHandler<ExtractProgressEventArgs> ExtractProgress
        {
            add
            {
                // Each add wraps the handler in a new lambda, so remove cannot detach it; Cancel
                // on the copied args is copied back to the library's args.
                this.ZLibZipFile.ExtractProgress += (sender, e) =>
                {
                    var args = new ExtractProgressEventArgs()
                    {
                        EventType = e.EventType,
                        EntriesExtracted = e.EntriesExtracted,
                        EntriesTotal = e.EntriesTotal,
                        Cancel = e.Cancel
                    };
                    value(sender, args);
                    e.Cancel = args.Cancel;
                };
            }
            remove
            {
            }
        }

        public void ExtractAll(string basePath)
        {
            // Files already present under basePath are overwritten silently, in the same way as
            // ZipEntry.Extract.
            this.ZLibZipFile.ExtractAll(basePath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.ZLibZipFile.Dispose();
        }

        #endregion
    }
}
