/*
 * Downloads a URL to a file through a Unity component and forwards each of the component's events
 * to the matching base trigger, so listeners and State follow the same sequence as with other
 * downloaders. Download queues the work for the main thread, where the component is created and
 * started. Streaming output is rejected: the stream constructor throws NotSupportedException.
 */
using System;
using EvdaFen.Threading;
namespace EvdaFen.Net.FileDownloader
{
    public class WWWFileDownloaderException : Exception
    {
        public WWWFileDownloaderException()
        {

        }

        public WWWFileDownloaderException(string Message)
            : base(Message)
        {

        }

        public WWWFileDownloaderException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {

        }
    }

    /// <summary>
    /// A Unity WWW implementation of FileDownloader
    /// </summary>
    public class WWWFileDownloader : FileDownloader
    {
        private WWWFileDownloaderComponent WWWFileDownloaderComponent;

        public WWWFileDownloader()
        {

        }

        public WWWFileDownloader(string Url, string OutputPath)
            : base(Url, OutputPath)
        {

        }

        public WWWFileDownloader(string Url, System.IO.Stream OutputStream)
            : base(Url, OutputStream)
        {
            throw new NotSupportedException("WWW does not support streaming!");
        }

        /// <summary>
        /// Set from the component's progress. It hides the base Progress, so reading through a
        /// FileDownloader reference still gives the byte-count ratio.
        /// </summary>
        public float Progress { get; protected set; }


        public override void Download()
        {
            // Runs DownloadImpl on the main thread, either immediately or later, so Download may
            // return before anything has started.
            UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(DownloadImpl);
        }
        private void DownloadImpl()
        {
            // State is Start from here on, before the component raises its own OnBeforeStart.
            State = States.Start;
            WWWFileDownloaderComponent = WWWFileDownloaderComponent.Create(this.Url, this.OutputPath);

            WWWFileDownloaderComponent.OnBeforeStart += (hdc) =>
            {
                TriggerOnBeforeStart();
            };

            WWWFileDownloaderComponent.OnAfterStart += (hdc) =>
            {
                TriggerOnAfterStart();
            };

            WWWFileDownloaderComponent.OnProgressChanged += (hdc) =>
            {
                Progress = hdc.Progress;
                TriggerOnProgressChanged();
            };

            WWWFileDownloaderComponent.OnComplete += (hdc) =>
            {
                TriggerOnComplete();
            };

            WWWFileDownloaderComponent.OnCancelled += (hdc) =>
            {
                TriggerOnCancelled();
            };

            WWWFileDownloaderComponent.OnError += (hdc, ex) =>
            {
                TriggerOnError(new WWWFileDownloaderException(ex.Message, ex));
            };

            WWWFileDownloaderComponent.Download();
        }

        /// <summary>
        /// Does nothing before DownloadImpl has run. Otherwise State changes only when the
        /// component raises OnCancelled.
        /// </summary>
        public override void Cancel()
        {
            if (WWWFileDownloaderComponent != null)
                WWWFileDownloaderComponent.Cancel();
        }
    }
}
