/*
 * Wraps an Ionic.Zip entry behind the IZipEntry interface and passes each member straight through
 * to the wrapped entry.
 */
using System;
using IonicZipEntry = Ionic.Zip.ZipEntry;

namespace EvdaFen.IO.Compression.IonicAdapter
{
    public class ZipEntry : IZipEntry
    {
        public ZipEntry(IonicZipEntry zipEntry)
        {
            this.ZLibZipEntry = zipEntry;
        }

        private IonicZipEntry ZLibZipEntry
        {
            get;
            set;
        }

        
        #region IZipEntry Members

        public string FileName
        {
            get { return this.ZLibZipEntry.FileName; }
        }

        public bool IsDirectory
        {
            get { return this.ZLibZipEntry.IsDirectory; }
        }

        /// <summary>
        /// This cast converts by numeric value, so the two enums must keep matching numbers.
        /// </summary>
        public CompressionMethod CompressionMethod
        {
            get { return (CompressionMethod)this.ZLibZipEntry.CompressionMethod; }
        }

        public Int64 CompressedSize
        {
            get { return this.ZLibZipEntry.CompressedSize; }
        }

        public Int64 UncompressedSize
        {
            get { return this.ZLibZipEntry.UncompressedSize; }
        }

        /// <summary>
        /// Existing files under baseDirectory are overwritten without prompting.
        /// </summary>
        public void Extract(string baseDirectory)
        {
            this.ZLibZipEntry.Extract(baseDirectory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
        }

        public void Extract(System.IO.Stream stream)
        {
            this.ZLibZipEntry.Extract(stream);
        }

        public System.IO.Stream OpenReader()
        {
            return this.ZLibZipEntry.OpenReader();
        }

        #endregion
    }
}
