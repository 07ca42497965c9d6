using System;
using System.IO;

namespace EvdaFen.Net.FileDownloader
{
    /// <summary>
    /// A base downloader for downloading a file from url
    /// </summary>
    public abstract class FileDownloader : IFileDownloader
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FileDownloader()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Url">URL of the file to download</param>
        public FileDownloader(string Url)
            : this()
        {
            // Each constructor chains to the simpler one, so Url is set before OutputPath or
            // OutputStream.
            this.Url = Url;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Url">URL of the file to download</param>
        /// <param name="OutputStream">Stream to write the output</param>
        public FileDownloader(string Url, System.IO.Stream OutputStream)
            : this(Url)
        {
            this.OutputStream = OutputStream;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Url">URL of the file to download</param>
        /// <param name="OutputPath">Path of the file to write the output</param>
        public FileDownloader(string Url, string OutputPath)
            : this(Url)
        {
            this.OutputPath = OutputPath;
        }

        /// <summary>
        /// Gets or sets the URL of the file to download
        /// </summary>
        public string Url
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the path of the file to write the output
        /// </summary>
        public string OutputPath
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the stream to write the output
        /// </summary>
        public Stream OutputStream
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the state of the file downloader
        /// </summary>
        public States State { get; protected set; }

        /// <summary>
        /// Read-buffer size in bytes: 1024 * 32 = 32768.
        /// </summary>
        public int BufferSize = 1024 * 32;//32KB
        public abstract void Download();
        public abstract void Cancel();

        /// <summary>
        /// Gets the total length of the file in bytes to download
        /// </summary>
        public long TotalLength { get; protected set; }
        /// <summary>
        /// Gets the downloaded length in bytes
        /// </summary>
        public long DownloadedLength { get; protected set; }
        /// <summary>
        /// Gets the start download time
        /// </summary>
        public DateTime StartTime { get; protected set; }
        /// <summary>
        /// Gets the complete download time
        /// </summary>
        public DateTime CompleteTime { get; protected set; }
        /// <summary>
        /// Gets the total time elapsed in seconds
        /// </summary>
        public float TimeElapsed
        {
            // Running states measure up to now; finished states use CompleteTime, which the
            // Complete, Cancelled and Error triggers set. Idle gives 0.
            get
            {
                switch (State)
                {
                    case States.Idle:
                        break;
                    case States.Start:
                        {
                            var elapsed = DateTime.Now - StartTime;
                            return (float)elapsed.TotalSeconds;
                        }
                    case States.Connecting:
                        {
                            var elapsed = DateTime.Now - StartTime;
                            return (float)elapsed.TotalSeconds;
                        }
                    case States.Downloading:
                        {
                            var elapsed = DateTime.Now - StartTime;
                            return (float)elapsed.TotalSeconds;
                        }
                    case States.Complete:
                        {
                            var elapsed = CompleteTime - StartTime;
                            return (float)elapsed.TotalSeconds;
                        }
                    case States.Failed:
                        {
                            var elapsed = CompleteTime - StartTime;
                            return (float)elapsed.TotalSeconds;
                        }
                    case States.Cancelled:
                        {
                            var elapsed = CompleteTime - StartTime;
                            return (float)elapsed.TotalSeconds;
                        }
                }

                return (0);
            }
        }
        /// <summary>
        /// Gets the average of the bytes per second rate
        /// </summary>
        public float BytesPerSecond
        {
            get
            {
                var timeElapsed = TimeElapsed;
                // Guards against dividing by zero right after StartTime is set.
                if (timeElapsed == 0)
                    return 0;
                switch (State)
                {
                    case States.Idle:
                        break;
                    case States.Start:
                        {
                            return (DownloadedLength / timeElapsed);
                        }
                    case States.Connecting:
                        {
                            return (DownloadedLength / timeElapsed);
                        }
                    case States.Downloading:
                        {
                            return (DownloadedLength / timeElapsed);
                        }
                    case States.Complete:
                        {
                            // On completion TotalLength is used instead of DownloadedLength, e.g.
                            // 1048576 bytes over 4 s gives 262144 bytes per second.
                            return (TotalLength / timeElapsed);
                        }
                    case States.Failed:
                        {
                            return (DownloadedLength / timeElapsed);
                        }
                    case States.Cancelled:
                        {
                            return (DownloadedLength / timeElapsed);
                        }
                }
                return (0);
            }
        }

        /// <summary>
        /// Gets the percentage of downloaded length
        /// </summary>
        public virtual float Progress
        {
            get
            {
                // Gives 0 when the size is unknown (TotalLength 0) rather than dividing by zero;
                // the result is a fraction from 0 to 1, not 0 to 100.
                if (DownloadedLength <= 0 || TotalLength <= 0)
                    return 0;

                return (float)DownloadedLength / (float)TotalLength;
            }
        }

        /// <summary>
        /// Triggers before the file download is started
        /// </summary>
        protected void TriggerOnBeforeStart()
        {
            // StartTime must be set before State leaves Idle, or TimeElapsed would measure from
            // DateTime.MinValue.
            StartTime = DateTime.Now;
            State = States.Start;
            if (OnBeforeStart != null)
                OnBeforeStart(this);
        }
        /// <summary>
        /// Triggers after the file download has started
        /// </summary>
        protected void TriggerOnAfterStart()
        {
            State = States.Connecting;
            if (OnAfterStart != null)
                OnAfterStart(this);
        }

        /// <summary>
        /// Triggers when the file downloader reports a progress change
        /// </summary>
        protected void TriggerOnProgressChanged()
        {
            State = States.Downloading;
            if (OnProgressChanged != null)
                OnProgressChanged(this);
        }

        /// <summary>
        /// Triggers when the file download is completed
        /// </summary>
        protected void TriggerOnComplete()
        {
            // CompleteTime is set before State changes, so a finished state never reads a stale
            // end time.
            CompleteTime = DateTime.Now;
            State = States.Complete;
            if (OnComplete != null)
                OnComplete(this);
        }
        /// <summary>
        /// Triggers when the file download is cancelled
        /// </summary>
        protected void TriggerOnCancelled()
        {
            CompleteTime = DateTime.Now;
            State = States.Cancelled;
            if (OnCancelled != null)
                OnCancelled(this);
        }
        /// <summary>
        /// Triggers when an error exception is occured while downloading the file
        /// </summary>
        /// <param name="exception"></param>
        protected void TriggerOnError(Exception exception)
        {
            CompleteTime = DateTime.Now;
            State = States.Failed;
            if (OnError != null)
                OnError(this, exception);
        }

        public event System.Action<IFileDownloader> OnBeforeStart;
        public event System.Action<IFileDownloader> OnAfterStart;
        public event System.Action<IFileDownloader> OnProgressChanged;
        public event System.Action<IFileDownloader> OnComplete;
        public event System.Action<IFileDownloader> OnCancelled;
        public event System.Action<IFileDownloader, Exception> OnError;
        /// <summary>
        /// Public lock object for callers; nothing in this class locks on it.
        /// </summary>
        public object SyncObject = new object();

        /// <summary>
        /// Returns true if internet connection is available
        /// </summary>
        protected bool IsInternetConnectionAvailable { get { return HttpRequest.IsInternetConnectionAvailable; } }
    }
}
