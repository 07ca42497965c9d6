/*
 * Describes a disposable zip archive with its entries, a settable buffer size, extraction of all
 * entries and an extraction progress event.
 */
using System;
using System.Collections.Generic;

namespace EvdaFen.IO.Compression
{
    public interface IZipFile : IDisposable
    {
        string Name { get; }

        int BufferSize { get; set; }

        ICollection<IZipEntry> Entries { get; }

        void ExtractAll(string basePath);

        event EventHandler<ExtractProgressEventArgs> ExtractProgress;
    }
}
