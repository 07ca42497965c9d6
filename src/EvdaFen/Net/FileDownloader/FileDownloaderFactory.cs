/*
 * Builds downloaders through a parameterless constructor and then assigns Url and either
 * OutputPath or OutputStream, so callers get a configured instance that has not been started.
 */
namespace EvdaFen.Net.FileDownloader
{
    public static class FileDownloaderFactory
    {
        static public TFileDownloader Create<TFileDownloader>(string Url, string OutputPath) where TFileDownloader : FileDownloader, new()
        {
            var fileDownloader = new TFileDownloader();
            fileDownloader.Url = Url;
            fileDownloader.OutputPath = OutputPath;
            return (fileDownloader);
        }

        static public TFileDownloader Create<TFileDownloader>(string Url, System.IO.Stream OutputStream) where TFileDownloader : FileDownloader, new()
        {
            var fileDownloader = new TFileDownloader();
            fileDownloader.Url = Url;
            fileDownloader.OutputStream = OutputStream;
            return (fileDownloader);
        }

        /// <summary>
        /// Picks the implementation by flag: AllowWWW true yields a WWWFileDownloader, and false
        /// (the default) an HTTPRequestFileDownloader. Either one is set to write to OutputPath.
        /// </summary>
        static public FileDownloader Create(string Url, string OutputPath, bool AllowWWW = false)
        {
            var fileDownloader = default(FileDownloader);
            if (AllowWWW)
                fileDownloader = FileDownloaderFactory.Create<WWWFileDownloader>(Url, OutputPath);
            else
                fileDownloader = FileDownloaderFactory.Create<HTTPRequestFileDownloader>(Url, OutputPath);

            return (fileDownloader);
        }
    }
}
