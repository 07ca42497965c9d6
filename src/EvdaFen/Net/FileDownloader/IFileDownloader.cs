/*
 * Describes a cancelable download from a URL that reports total and downloaded lengths, progress,
 * its state and an output stream.
 */
using System.IO;
namespace EvdaFen.Net.FileDownloader
{
    public interface IFileDownloader
    {
        void Download();
        void Cancel();

        string Url { get; }
        long TotalLength { get; }
        long DownloadedLength { get; }
        float Progress { get; }
        States State { get; }
        Stream OutputStream { get; }
    }
}
