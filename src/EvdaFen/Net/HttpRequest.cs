/*
 * Builds HTTP requests against one of several server path prefixes and tracks whether the internet
 * is reachable. A caller sets Url, optionally adds form fields, binary parts or headers,
 * subscribes to RequestDone, RequestFailed and RequestProcessing, then calls Start, which queues
 * DownloadProcessThreaddable on a shared lowest-priority SmartThreadPool. DownloadProcess runs the
 * same attempt loop as a coroutine. Both variants send GET when the form is empty and POST
 * otherwise, poll until done, record failures as bracketed codes, and retry up to MaxRetries times
 * before raising a failure or storing Data and ResponseHeaders. The static half does one-time
 * setup and runs a connection test that fetches test URLs, checks each body with a validator, and
 * queues the availability events on the main thread.
 */
using System;

using System.IO;
using System.Collections;
using System.Collections.Generic;

using System.Text;
using Amib.Threading;
using WorkItemPriority = Amib.Threading.WorkItemPriority;

using UnityEngine;
using EvdaFen.Threading;
using Http;
using EvdaFen.Net.Datamodel;
namespace EvdaFen.Net
{
    /// <summary>
    /// HTTP Request
    /// </summary>
    /// 
    ///<example>
    /// This is an example of download the image.
    /// <code>
    /// HttpRequest newRequest = new HttpRequest();
    /// newRequest.Url = "http://www.files.example/test.png";
    /// newRequest.RequestDone += (httpRequest) => {
    ///     if (httpRequest.Data != null)
    ///     {
    ///         Texture texture = new Texture2D(1,1);
    ///         texture.LoadImage(httpRequest.Data);
    ///     }    
    /// };
    /// newRequest.RequestFailed += (httpRequest, ex) => {
    ///     EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Download failed", ex);
    /// }
    /// </code>
    /// </example>
    public partial class HttpRequest
    {
        /// <summary>
        /// Selects which server path prefix GetBaseUrl returns; each member maps to an entry in
        /// LoadLocationPath, and several members share the same api/ prefix.
        /// </summary>
        public enum LoadLocation
        {
            EvdaFen,
            EvdaFenAPIDev,
            EvdaFenACP,
            EvdaFenACPDev,
            EvdaFenWaiACP,
            EvdaFenJackyACP,
            EvdaFenCloud
        }

        /// <summary>
        /// Static and shared by every request, so changing it redirects all later GetUrl calls.
        /// Init also reads it: any value other than EvdaFen makes Init replace
        /// InternetConnectionTestUrls.
        /// </summary>
        public static LoadLocation CurrentLoadLocation = LoadLocation.EvdaFen;
        /// <summary>The game's servers: the address is the setting GAME_SERVER_URL.</summary>
        public static readonly string ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8787/";
        /// <summary>
        /// Every LoadLocation member needs an entry here, because GetBaseUrl indexes the dictionary
        /// directly and a missing key throws KeyNotFoundException. Each prefix ends with a slash,
        /// so Path.Combine appends the path without adding a separator.
        /// </summary>
        public static Dictionary<LoadLocation, string> LoadLocationPath = new Dictionary<LoadLocation, string>()
        {
            {LoadLocation.EvdaFen, ServerUrl + "api/"},
            {LoadLocation.EvdaFenAPIDev, ServerUrl + "api/"},
            {LoadLocation.EvdaFenACP, ServerUrl + "ACP/"},
            {LoadLocation.EvdaFenACPDev, ServerUrl + "ACPDev/"},
            {LoadLocation.EvdaFenWaiACP, ServerUrl + "userAACP/"},
            {LoadLocation.EvdaFenJackyACP, ServerUrl + "userBACP/"},
            {LoadLocation.EvdaFenCloud, ServerUrl + "api/"},
        };

        /// <summary>
        /// Start stamps StartRequest, and each download method stamps StartDownload, with local
        /// DateTime.Now.
        /// </summary>
        private DateTime StartRequest;
        private DateTime StartDownload;
        private DateTime EndDownload;

        /// <summary>
        /// Every construction calls the static Init, which returns at once after its first run, so
        /// the first request created also sets up the connection-test state and the model request
        /// helpers.
        /// </summary>
        public HttpRequest()
        {
            Init();
        }

        public static string GetBaseUrl()
        {
            return LoadLocationPath[CurrentLoadLocation];
        }

        /// <summary>
        /// Path.Combine joins the prefix and the path; e.g. with the default location,
        /// GetUrl("x.php") yields ServerUrl + "api/x.php". A rooted path replaces the prefix
        /// instead of being appended to it.
        /// </summary>
        public static string GetUrl(string path)
        {
            return Path.Combine(GetBaseUrl(), path);
        }

        /// <summary>
        /// Resolved on each call, so it follows the current value of CurrentLoadLocation.
        /// </summary>
        public static string GetProtocolRequestUrl()
        {
            return GetUrl("request-unity.php");
        }

        // Events
        public event Action<HttpRequest> RequestDone;
        /// <summary>
        /// Handlers run on whichever thread executes the download: a SmartThreadPool worker after
        /// Start, or the thread that enumerates DownloadProcess.
        /// </summary>
        public event Action<HttpRequest, Exception> RequestFailed;
        /// <summary>
        /// Receives -1 at the start of each attempt, then only values above zero taken from the
        /// underlying request's progress while polling.
        /// </summary>
        public event Action<HttpRequest, float> RequestProcessing;

        //All parameters
        public static bool ForceError = false;

        public string Url;
        /// <summary>
        /// Milliseconds the threaded download sleeps between polls of the request; zero only yields
        /// the time slice between polls.
        /// </summary>
        public int WaitMS;
        /// <summary>
        /// Assigned only on success, to the response bytes; a failed request leaves it at its
        /// previous value.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Allows a first attempt plus up to MaxRetries retries: the loop continues while retry
        /// &lt;= MaxRetries, so the default of 3 allows four attempts in all.
        /// </summary>
        public int MaxRetries = 3;
        /// <summary>
        /// Seconds to wait before each retry. The threaded variant converts it with RoundToInt, so
        /// 3 becomes 3000 ms, while the coroutine variant passes it to WaitForSeconds.
        /// </summary>
        public float RetryDelay = 3;

        /// <summary>
        /// Maps an HttpRequestMethod to its verb; any value other than Get or Post falls back to
        /// GET.
        /// </summary>
        public static string MethodToString(HttpRequestMethod method)
        {
            switch (method)
            {
                case HttpRequestMethod.Get:
                    return "GET";
                case HttpRequestMethod.Post:
                    return "POST";
                default:
                    return "GET";
            }
        }


        /// <summary>
        /// Invokes RequestDone synchronously on the calling thread; nothing happens when there are
        /// no subscribers.
        /// </summary>
        private void RaiseCompleted()
        {
            if (RequestDone != null)
                RequestDone(this);            
        }

        private void RaiseFailed(Exception ex)
        {
            if (RequestFailed != null)
                RequestFailed(this, ex);

        }

        private void RaiseProcessing(float Progress)
        {
            if (RequestProcessing != null)
                RequestProcessing(this, Progress);
        }

        #region Download
        /// <summary>
        /// Filled only on success, as a new dictionary built from the response headers, so it still
        /// holds them after the request is disposed.
        /// </summary>
        public Dictionary<string, string> ResponseHeaders { get; private set; }
        /// <summary>
        /// The request object for the current attempt. It is replaced on every attempt and set to
        /// null by DisposeWWW.
        /// </summary>
        public Request WWW { get; private set; }
        /// <summary>
        /// When true, the success path leaves WWW undisposed, so callers can still inspect it after
        /// RequestDone.
        /// </summary>
        public bool PreserveWWW { get; private set; }

        /// <summary>
        /// Backing field for WWWForm. The download methods test this field directly, so an unread
        /// form counts as empty without being created.
        /// </summary>
        private WWWForm_Replacement m_form;
        public WWWForm_Replacement WWWForm
        {
            get
            {
                if (m_form == null)
                    m_form = new WWWForm_Replacement();
                return m_form;
            }
            set
            {
                m_form = value;
            }
        }

        /// <summary>
        /// Adding a field makes the form non-empty, which switches the download to POST. The form's
        /// headers are then copied into HttpHeaders again if that table already exists.
        /// </summary>
        public void AddPostData(string key, string value)
        {
            WWWForm.AddField(key, value);
            RefreshFormHeaders();
        }

        /// <summary>
        /// Does nothing until HttpHeaders has been read once, because that first read clones the
        /// form headers anyway. Form headers overwrite any custom header that has the same key.
        /// </summary>
        private void RefreshFormHeaders()
        {
            if (httpHeaders == null)
                return;
            foreach (DictionaryEntry entry in WWWForm.headers)
                httpHeaders[entry.Key] = entry.Value;
        }

        /// <summary>
        /// Null until HttpHeaders is first read. The GET branch of the threaded download sends
        /// headers only when this field is non-null.
        /// </summary>
        private Hashtable httpHeaders;
        public Hashtable HttpHeaders
        {
            get
            {
                if (httpHeaders == null)
                {
                    // The headers are cloned once from the form the first time they are read.
                    // AddPostData and AddBinaryData copy the form's headers into this table again,
                    // so add custom headers through AddHeader.
                    httpHeaders = (Hashtable)WWWForm.headers.Clone();
                }
                return httpHeaders;
            }
        }

        /// <summary>
        /// Goes through HttpHeaders, so the first call clones the form headers before storing the
        /// value. A later AddPostData or AddBinaryData overwrites this key if the form defines it
        /// too.
        /// </summary>
        public void AddHeader(string key, string value)
        {
            HttpHeaders[key] = value;
        }

        /// <summary>
        /// Works like AddPostData but adds a file part: the form becomes non-empty, so the request
        /// is sent as POST.
        /// </summary>
        public void AddBinaryData(string key, byte[] bytes, string filename, string mimetype)
        {
            WWWForm.AddBinaryData(key, bytes,  filename, mimetype);
            RefreshFormHeaders();
        }

        /// <summary>
        /// Returns as soon as the work is queued, so completion is reported only through the
        /// events. A null Url is logged and throws before anything is queued; an empty string
        /// passes this check.
        /// </summary>
        public void Start()
        {
            if (this.Url == null)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Url is not set");
                throw new InvalidOperationException("Url is not set");
            }
            this.StartRequest = DateTime.Now;

            this.CreateDownloader();
        }

        /// <summary>
        /// Reset to 0 before each poll loop and updated only with positive values from the request.
        /// </summary>
        public float Progress { get; private set; }

        

        /// <summary>
        /// Runs the whole request synchronously, blocking its thread with Thread.Sleep while
        /// polling and between retries; CreateDownloader runs it on a pool worker. Each pass builds
        /// a fresh request, sends it, and polls until it is done or reports an error. It then
        /// checks the result in a fixed order: transport error, missing response, a status other
        /// than 200 or 304, null body, empty body, 25-byte body. The first match sets wwwErr,
        /// counts the attempt and disposes the request.
        /// </summary>
        public void DownloadProcessThreaddable()
        {
            bool testErrorRetry = false;
            bool writeLog = false;

            this.StartDownload = System.DateTime.Now;

            // An empty wwwErr means the current attempt succeeded. Every failure path writes a
            // bracketed code such as [003] into it, and the last code ends up in the failure
            // exception message.
            string wwwErr = string.Empty;
            int retry = 0;

            if (this.WWWForm.data.Length > 10000)
            {
                
            }

            do
            {
                // There is no delay before the first attempt; each retry sleeps RetryDelay seconds
                // first.
                if (retry > 0)
                    System.Threading.Thread.Sleep(Mathf.RoundToInt(this.RetryDelay * 1000));
                wwwErr = string.Empty;

                // Sending -1 tells RequestProcessing subscribers that a new attempt has started
                // and no progress is known yet.
                RaiseProcessing(-1);

                try
                {
                    // An absent or empty form means GET; any field or binary part makes the
                    // request a POST carrying the form body.
                    if (m_form == null || WWWForm.data.Length == 0)
                    {
                        WWW = new Http.Request("GET", Url);
                        // GET sends only headers already held in httpHeaders; reading the
                        // HttpHeaders property here would create the table from the form.
                        if (httpHeaders != null)
                        {
                            foreach (var item in httpHeaders.Keys)
                            {
                                WWW.AddHeader(item.ToString(), httpHeaders[item].ToString());
                            }
                        }
                    }
                    else
                    {
                        WWW = new Http.Request("POST", Url, WWWForm.data);
                        // Custom headers are always sent with POST. A GET request carries them
                        // only once a header has been added.
                        foreach (var item in HttpHeaders.Keys)
                        {
                            WWW.AddHeader(item.ToString(), HttpHeaders[item].ToString());
                        }
                    }

                    // The request does not ask the server for gzip-encoded content.
                    WWW.acceptGzip = false;

                    if (writeLog)
                    {
                        Debug.Log("Send start:" + DateTime.Now);
                    }

                    WWW.Send();

                    
                }
                catch (Exception ex)
                {
                    if (writeLog)
                    {
                        Debug.LogError("Retry:" + retry + ":" + this.MaxRetries);
                        Debug.LogError("Weird exception:" + ex.Message);
                        Debug.LogException(ex);
                    }
                    // A send failure is recorded as [001] and the request is disposed, so WWW is
                    // null and the polling block below is skipped for this attempt.
                    wwwErr = string.Format("[001] {0}", ex.Message);

                    this.DisposeWWW();
                    retry++;

                }
                if (writeLog)
                {
                    Debug.Log("Enter loop:" + DateTime.Now);
                }
                // Wait until download complete
                Progress = 0f;
                // WWW is null here only when sending threw and DisposeWWW has run.
                if (WWW != null)
                {
                    while (!WWW.isDone)
                    {
                        try
                        {
                            // An error ends polling early even if isDone has not turned true; the
                            // checks below then record it as [003].
                            if (WWW.error != null)
                                break;

                            // update percentage
                            float progress = WWW.progress;
                            if (progress > 0)
                            {
                                if (writeLog)
                                {
                                    Debug.Log("Progress:" + progress);
                                }
                                Progress = progress;
                                RaiseProcessing(Progress);
                            }
                            // ForceError is a static switch: while it is set, every poll of every
                            // threaded request throws. The exception is caught as [002] and
                            // counted as a failed attempt.
                            if (ForceError || testErrorRetry)
                            {
                                throw new Exception("Forced fucked in loop!!!!!" + retry);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while polling records [002] and leaves the loop.
                            // Because wwwErr is then non-empty, the result checks are skipped, but
                            // the attempt is still counted and the request disposed.
                            wwwErr = string.Format("[002] {0}", ex.Message);
                            break;
                        }
                        System.Threading.Thread.Sleep(this.WaitMS);
                    }

                    try
                    {
                        //When www stop it sometimes does not set back to WWW.isDone to true
                        if (String.IsNullOrEmpty(wwwErr))
                        {
                            if (WWW.error != null)
                            {
                                wwwErr = string.Format("[003] {0}", WWW.error);
                            }
                            else if (WWW.response == null)
                            { 
                                wwwErr = "[011] Response is null";
                            }
                            else if (WWW.response.status != 200 && WWW.response.status != 304)
                            {
                                // Both 200 and 304 count as success. Any other status becomes
                                // [012], e.g. a 404 response gives a message that starts with
                                // "[012] HTTP response error: 404".
                                wwwErr = string.Format("[012] HTTP response error: {0} {1}", WWW.response.status, WWW.response.message);
                            }
                            else if (WWW.bytes == null)
                            {
                                wwwErr = "[004] Data is null";
                            }
                            else if (WWW.bytes.Length == 0)
                            {
                                wwwErr = "[005] No data is downloaded";
                            }
                            else if (WWW.bytes.Length == 25)
                            {
                                // A body of exactly 25 bytes is treated as a failure and retried.
                                wwwErr = "[006] Url inaccessible";
                            }
                        }

                        if (!String.IsNullOrEmpty(wwwErr))
                        {
                            // Each failed check counts as one attempt, and the request is disposed
                            // so the next pass builds a fresh one.
                            retry++;
                            DisposeWWW();
                        }
                }
                    catch (System.Exception ex)
                {
                    // An exception while inspecting the result is not retried. It is logged as
                    // [009], the request is disposed, and the exception is rethrown out of the
                    // method without raising RequestFailed.
                    wwwErr = string.Format("[009] {0}", ex.ToString());
                    EvdaFenDebugTrace.TaggedError(this.GetType().Name, wwwErr);
                    DisposeWWW();
                    throw;
                }        
            }

            }while (!string.IsNullOrEmpty(wwwErr) && retry <= MaxRetries);

            if (writeLog)
            {
                Debug.Log("Done:" + DateTime.Now);
            }

            try
            {
                // A non-empty wwwErr after the loop means every attempt failed; e.g. with
                // MaxRetries at 3, four failed attempts end here carrying the last attempt's code.
                if (!String.IsNullOrEmpty(wwwErr))
                {
                    DisposeWWW();
                    RaiseFailed(new Exception(string.Format("HttpRequest: DownloadProcess() {0} {1}", Url, wwwErr)));
                }
                else
                {
                    // Stores the body and copies the headers before any disposal, because
                    // DisposeWWW drops the request that holds them.
                    if (WWW.bytes != null && WWW.bytes.Length > 0)
                    {
                        Data = WWW.bytes;
                        ResponseHeaders = new Dictionary<string, string>(WWW.responseHeaders);
                    }
                    else
                    {
                        DisposeWWW();
                        RaiseFailed(new Exception(string.Format("HttpRequest: DownloadProcess() {0} {1}", Url, wwwErr)));
                    }

                    if (!PreserveWWW)
                    {
                        DisposeWWW();
                    }
                    RaiseCompleted();
                }
            }
            catch (System.Exception ex)
            {
                // [010] covers exceptions thrown while storing the result or by a RequestDone or
                // RequestFailed handler; they are logged and rethrown.
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "[010] {0}", ex.ToString());
                this.DisposeWWW();
                throw;
            }
        }

        /// <summary>
        /// Coroutine form of the same attempt loop, driven by enumerating it with Unity yield
        /// instructions instead of sleeping; it polls every 0.1 seconds rather than every WaitMS.
        /// Unlike the threaded variant, its GET requests carry no custom headers, it does not
        /// consult ForceError, it logs the final error as [008], and it reports [009] and [010] as
        /// warnings rather than errors.
        /// </summary>
        public IEnumerable DownloadProcess()
        {
            Debug.Log("Download process:" + this.Url);
            this.StartDownload = DateTime.Now;
            string wwwErr = string.Empty;
            int retry = 0;
            do
            {
                // RetryDelay is in seconds here and is passed straight to WaitForSeconds.
                if (retry > 0)
                    yield return new WaitForSeconds(RetryDelay);

                wwwErr = string.Empty;

                RaiseProcessing(-1);

                try
                {
                    // Makes the same GET or POST choice as the threaded loop, but this GET branch
                    // adds no headers.
                    if (m_form == null || WWWForm.data.Length == 0)
                    {
                        WWW = new Http.Request("GET", Url);
                    }
                    else
                    {
                        WWW = new Http.Request("POST", Url, WWWForm.data);
                        foreach (var item in HttpHeaders.Keys)
                        {
                            WWW.AddHeader(item.ToString(), HttpHeaders[item].ToString());
                        }
                    }
                    
                    // Strongly disable gzip by default
                    WWW.acceptGzip = false;

                    // Send request
                    WWW.Send();
                }
                catch (Exception ex)
                {
                    wwwErr = string.Format("[001] {0}", ex.Message);

                    DisposeWWW();
                    retry++;
                }

                // Wait until download complete
                Progress = 0f;
                if (WWW != null)
                {
                    while (!WWW.isDone)
                    {
                        try
                        {
                            if (WWW.error != null)
                                break;

                            // update percentage
                            float progress = WWW.progress;
                            if (progress > 0)
                            {
                                Progress = progress;
                                RaiseProcessing(Progress);
                            }
                        }
                        catch (Exception ex)
                        {
                            wwwErr = string.Format("[002] {0}", ex.Message);
                            break;
                        }
                        // Yields 0.1 seconds between polls, so progress events arrive at most
                        // about ten times a second.
                        yield return new WaitForSeconds(0.1f);
                    }

                    try
                    {
                        //When www stop it sometimes does not set back to WWW.isDone to true
                        if (String.IsNullOrEmpty(wwwErr))
                        {
                            if (WWW.error != null)
                            {
                                wwwErr = string.Format("[003] {0}", WWW.error);
                            }
                            else if (WWW.response == null)
                            {
                                wwwErr = "[011] Response is null";
                            }
                            else if (WWW.response.status != 200 && WWW.response.status != 304)
                            {
                                wwwErr = string.Format("[012] HTTP response error: {0} {1}", WWW.response.status, WWW.response.message);
                            }
                            else if (WWW.bytes == null)
                            {
                                wwwErr = "[004] Data is null";
                            }
                            else if (WWW.bytes.Length == 0)
                            {
                                wwwErr = "[005] No data is downloaded";
                            }
                            else if (WWW.bytes.Length == 25)
                            {
                                wwwErr = "[006] Url inaccessible";
                            }
                        }

                        if (!String.IsNullOrEmpty(wwwErr))
                        {
                            retry++;
                            DisposeWWW();
                        }
                    }
                    catch (Exception ex)
                    {
                        // As in the threaded loop, an exception while inspecting the result stops
                        // the coroutine by rethrowing instead of retrying.
                        wwwErr = string.Format("[009] {0}", ex.ToString());
                        EvdaFenDebugTrace.TaggedWarning(this.GetType().Name, wwwErr);
                        DisposeWWW();
                        throw;
                    }
                }
            }
            while (!String.IsNullOrEmpty(wwwErr) && retry <= MaxRetries);

            try
            {
                // Reached once every attempt has failed; the last error is logged as [008] and
                // then reported through RequestFailed.
                if (!String.IsNullOrEmpty(wwwErr))
                {
                    DisposeWWW();
                    EvdaFenDebugTrace.TaggedWarning(this.GetType().Name, "[008] {0}", wwwErr);
                    RaiseFailed(new Exception(string.Format("HttpRequest: DownloadProcess() {0} {1}", Url, wwwErr)));
                }
                else
                {
                    if (WWW.bytes != null && WWW.bytes.Length > 0)
                    {
                        Data = WWW.bytes;
                        ResponseHeaders = new Dictionary<string, string>(WWW.responseHeaders);
                    }
                    else
                    {
                        DisposeWWW();
                        RaiseFailed(new Exception(string.Format("HttpRequest: DownloadProcess() {0} {1}", Url, wwwErr)));
                    }

                    if (!PreserveWWW)
                    {
                        DisposeWWW();
                    }
                    RaiseCompleted();
                }
            }
            catch (System.Exception ex)
            {
                EvdaFenDebugTrace.TaggedWarning(this.GetType().Name, "[010] {0}", ex.ToString());
                DisposeWWW();
                throw;
            }
        }

        /// <summary>
        /// A repeated call finds WWW null and does nothing. The request is disposed only if its
        /// type implements IDisposable; either way the property is cleared.
        /// </summary>
        public void DisposeWWW()
        {
            if (WWW != null)
            {
                if (WWW is IDisposable)
                {
                    (WWW as IDisposable).Dispose();
                }

                WWW = null;
            }
        }



        /// <summary>
        /// One pool shared by all requests. It is created on first use with 1 to 8 worker threads
        /// at lowest thread priority and a 10000 ms idle timeout, and the pool's exception delegate
        /// is wired to Debug.LogException.
        /// </summary>
        public static SmartThreadPool SmartThreadPool
        {
            get
            {
                if (_smartThreadPool == null)
                {
                    STPStartInfo info = new STPStartInfo()
                    {
                        IdleTimeout = 10000,
                        MaxWorkerThreads = 8,
                        MinWorkerThreads = 1,
                        ThreadPriority = System.Threading.ThreadPriority.Lowest
                    };

                    _smartThreadPool = new SmartThreadPool(info);
                    _smartThreadPool.ExceptionDelegate += Debug.LogException;

                }
                return _smartThreadPool;
            }
        }

        /// <summary>
        /// Queues threadFunction on the shared pool at the given priority and returns the work
        /// item's result handle.
        /// </summary>
        protected static IWorkItemResult StartThread(string threadName, Action threadFunction, WorkItemPriority priority = WorkItemPriority.Lowest)
        {
            return SmartThreadPool.QueueWorkItem(threadFunction, priority);
        }

        /// <summary>
        /// Called by Start. The returned handle is discarded, so the request can be observed only
        /// through its events.
        /// </summary>
        public void CreateDownloader()
        {
            StartThread("HttpRequestDownloader", this.DownloadProcessThreaddable, WorkItemPriority.Lowest);

        }

        #endregion

        /// <summary>
        /// Decodes the form body as UTF-8 for display and truncates it to 1000 characters followed
        /// by " ... "; e.g. a 1500-character body shows only its first 1000. Reading WWWForm and
        /// HttpHeaders here creates the form and the header table if absent, so a later threaded
        /// GET will then send those headers.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("HttpRequest:\n{0}\n", Url);

            string postdata = Encoding.UTF8.GetString(WWWForm.data);
            if (postdata.Length>1000)
            {
                sb.Append(postdata.Substring(0, 1000));
                sb.Append(" ... ");
            }
            else
            {
                sb.AppendFormat("Data:\n{0}\n", postdata);    
            }

            sb.AppendFormat("Headers:\n{0}\n", HttpHeaders != null ? HttpHeaders.toJson() : string.Empty);
            return sb.ToString();
        }
    }

    public partial class HttpRequest
    {
        private static SmartThreadPool _smartThreadPool;
        private static UIThreadDispatcher.TaskNode testInternetConnection;

        /// <summary>
        /// When true, the connection test sends no request, waits out the full
        /// TestConnectionTimeOut for each URL, and reports failure.
        /// </summary>
        public static bool SimulateNoInternetConnection;
        /// <summary>
        /// Holds the last test result, and the test compares its new result against it to detect a
        /// change. The public getter does not read it; it asks NetworkStatus instead.
        /// </summary>
        private static bool _IsInternetConnectionAvailable;
        public static bool IsInternetConnectionAvailable
        {
            get
            {
                // Reports adapter reachability at the moment of the call, independent of the HTTP
                // test result.
                return NetworkStatus.NetworkReachability != NetworkStatus.AdapterConnectivity.NotReachable;
            }
            private set
            {
                _IsInternetConnectionAvailable = value;
            }

        }

        public static bool IsInited { get; private set; }
        public static bool IsInternetConnectionTested { get; private set; }
        public static bool IsTesting { get; private set; }
        /// <summary>
        /// Counts the test runs that got past the IsTesting guard.
        /// </summary>
        public static int TestTriggered { get; private set; }
        public static DateTime LastTestTriggeredDateTime { get; private set; }
        public static DateTime LastTestedDateTime {  get; private set; }
        public static DateTime LastAvailableDateTime {  get; private set; }
        public static DateTime LastDroppedDateTime { get; private set; }

        /// <summary>
        /// Each test URL is given up to 10 seconds of wall time.
        /// </summary>
        private static readonly TimeSpan TestConnectionTimeOut = new TimeSpan(0, 0, 10);


        public static String LastTestedUrl { get; private set; }
        /// <summary>
        /// Seconds between scheduled tests: 10 after Init or when the connection becomes available,
        /// 5 after it drops.
        /// </summary>
        public static float ScheduledTestConnectionTimeOut { get; private set; }

        /// <summary>
        /// Runs once until Reset clears IsInited. It marks the connection as available and tested
        /// before any test runs, registers handlers that switch the scheduled interval between 10
        /// and 5 seconds, and initialises the model request types.
        /// </summary>
        public static void Init()
        {
            if (IsInited)
                return;

            HttpRequestControl.GetOrCreate("default");
            IsInited = true;

            ScheduledTestConnectionTimeOut = 10;
            IsInternetConnectionAvailable = true;
            IsInternetConnectionTested = true;
            // Only the default location keeps the test URL list from the field initialiser; any
            // other location replaces it with a new dictionary that holds one test URL.
            if (CurrentLoadLocation != LoadLocation.EvdaFen)
            {
                InternetConnectionTestUrls = new Dictionary<string, Predicate<string>>()
                {
                    {ServerUrl + "connection_testing.txt", InternetConnectionCheckValidator},
                };
            }

            // These handlers are added with +=; because Reset clears the events, each Init after a
            // Reset registers them once more.
            OnInternetConnectionAvailable += () => { ScheduledTestConnectionTimeOut = 10; };
            OnInternetConnectionDropped += () => { ScheduledTestConnectionTimeOut = 5; };
            TestInternetConnection();
            ScheduledTestInternetConnection();
            DataModelRequest.Init();
            PersistentModelRequest.Init(); 
        }

        /// <summary>
        /// Clears the initialised flag and every subscriber of the four connection events, so the
        /// next Init or new HttpRequest repeats setup and outside subscribers must register again.
        /// </summary>
        public static void Reset()
        {
            IsInited = false;
            IsInternetConnectionTested = false;
            testInternetConnection = null;

            OnInternetConnectionTested = null;
            OnInternetConnectionAvailable = null;
            OnInternetConnectionStillAvailable = null;
            OnInternetConnectionDropped = null;
            ScheduledTestConnectionTimeOut = 10;
            IsInternetConnectionAvailable = true;
            IsInternetConnectionTested = true;
        }

        public static event Action OnInternetConnectionTested;
        public static event Action OnInternetConnectionAvailable;
        public static event Action OnInternetConnectionStillAvailable;
        public static event Action OnInternetConnectionDropped;

        /// <summary>
        /// On the main thread it runs the action directly. On any other thread it enqueues the
        /// action on the main thread and blocks, checking a flag every millisecond, until the
        /// action has run, so the main thread must be free to run it.
        /// </summary>
        private static void RunInMainThread(Action Action)
        {
            if (ThreadService.IsMainThread)
            {
                Action();    
            }
            else
            {
                Boolean isDone = false;
                UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(() =>
                {
                    Action();
                    isDone = true;
                });
                while (!isDone)
                { System.Threading.Thread.Sleep(1); }
            }
        }

        public static Boolean UnityIsInternetReachable
        { 
            get { return UnityInternetReachability != UnityEngine.NetworkReachability.NotReachable; }
        }

        /// <summary>
        /// Casts NetworkStatus's value straight to Unity's enum, so the two enums must share
        /// numeric values.
        /// </summary>
        public static UnityEngine.NetworkReachability UnityInternetReachability
        {
            get{return (UnityEngine.NetworkReachability)NetworkStatus.NetworkReachability;}
        }

        /// <summary>
        /// A second run while one is already in progress exits at once. When Unity reports the
        /// network reachable, it tries each test URL in enumeration order, waiting up to
        /// TestConnectionTimeOut for each, and stops at the first one that completes with no error
        /// and whose body passes its validator; a null validator accepts any body. It then stores
        /// the result and stamps the time of the last success or drop. Available or Dropped is
        /// queued only when the result differs from the previous one.
        /// </summary>
        private static IEnumerator InternalTestInternetConnectionEnumerator()
        {
            if (IsTesting)
                yield break;

            LastTestTriggeredDateTime = DateTime.Now;

            IsTesting = true;
            Boolean result = false;
            TestTriggered++;

            if (UnityIsInternetReachable)
            {
                LastTestedUrl = "Testing ... ";
                foreach (var kvp in InternetConnectionTestUrls)
                {
                    LastTestedUrl = kvp.Key;
                    Predicate<String> validator = kvp.Value;
                    DateTime start = DateTime.Now;
                    TimeSpan requestTime = TimeSpan.Zero;
                    Http.Request www = null;
                    if (!SimulateNoInternetConnection)
                    {
                        www = new Http.Request("GET", LastTestedUrl);
                        try
                        {
                             www.Send();    
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    // Yields a frame on each pass and measures elapsed wall time, so the timeout
                    // is 10 real seconds whatever the frame rate.
                    while ((SimulateNoInternetConnection || !www.isDone) && (requestTime < TestConnectionTimeOut))
                    {
                        yield return new WaitForEndOfFrame();
                        requestTime = DateTime.Now - start;  
                        System.Threading.Thread.Sleep(1);                      
                    }
                    // A simulated outage always gives false. Otherwise the request must be done,
                    // have no error and pass the validator; e.g. a body of "1" passes
                    // InternetConnectionCheckValidator.
                    result = (!SimulateNoInternetConnection && www.isDone && string.IsNullOrEmpty(www.error) && (validator == null || validator(www.text)));
                    if(result)
                        break;
                }


            }
            else
            {
                LastTestedUrl = "Unity says not reachable, no test performed!";
                result = false;                
            }

            LastTestedDateTime = DateTime.Now;
            // Trigger the OnInternetConnectionTested Event
            if (!IsInternetConnectionTested)
            {
                IsInternetConnectionTested = true;
                TriggerOnInternetConnectionTested();
            }


            
            // Trigger different connection available/dropped events if changed
            Boolean StatusChanged = _IsInternetConnectionAvailable != result;
            // StatusChanged was computed from the stored result before this assignment overwrites
            // it; e.g. a previous true and a new false mark a drop and queue
            // OnInternetConnectionDropped.
            IsInternetConnectionAvailable = result;
            IsTesting = false;
            if (_IsInternetConnectionAvailable)
            {
                LastAvailableDateTime = DateTime.Now;
                TriggerOnInternetConnectionStillAvailable();
            }
            else
            {
                LastDroppedDateTime = DateTime.Now;
            }

            if (StatusChanged)
            {
                if (_IsInternetConnectionAvailable)
                {
                    TriggerOnInternetConnectionAvailable();
                }
                else
                {
                    TriggerOnInternetConnectionDropped();
                }
            }
        }

        /// <summary>
        /// Queues the handlers to run on the main thread instead of calling them from the test
        /// coroutine.
        /// </summary>
        private static void TriggerOnInternetConnectionTested()
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread( ExecuteOnInternetConnectionTested);
        }

        /// <summary>
        /// Runs the subscribers and then clears the event, so each subscriber is notified only
        /// once. An exception from a handler is caught and logged, and the event is still cleared
        /// afterwards.
        /// </summary>
        private static void ExecuteOnInternetConnectionTested()
        {
            if (OnInternetConnectionTested != null)
            {
                try
                {
                    OnInternetConnectionTested();
                }
                catch (Exception ex)
                {
                    EvdaFenDebugTrace.TaggedError("HttpRequest", "OnInternetConnectionDropped", ex);
                }

                OnInternetConnectionTested = null;
            }
        }

        public static void TriggerOnInternetConnectionAvailable()
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(ExecuteOnInternetConnectionAvailable);
        }

        /// <summary>
        /// Subscribers stay registered, so they run each time the connection changes to available.
        /// </summary>
        public static void ExecuteOnInternetConnectionAvailable()
        {
            if (OnInternetConnectionAvailable != null)
            {
                try
                {
                    OnInternetConnectionAvailable();
                }
                catch (Exception ex)
                {
                    EvdaFenDebugTrace.TaggedError("HttpRequest", "OnInternetConnectionDropped", ex);
                }
            }
        }

        public static void TriggerOnInternetConnectionStillAvailable()
        {
            // Passes the event's current delegate directly, captured at the time of this call,
            // instead of routing through a wrapper, so no exception handling is applied around the
            // handlers.
            UIThreadDispatcher.Instance.EnqueueOnMainThread(OnInternetConnectionStillAvailable);
        }

        private static void ExeceteOnInternetConnectionStillAvailable()
        {
            if (OnInternetConnectionStillAvailable != null)
            {
                try
                {
                    OnInternetConnectionStillAvailable();
                }
                catch (Exception ex)
                {
                    EvdaFenDebugTrace.TaggedError("HttpRequest", "ExeceteOnInternetConnectionStillAvailable", ex);
                }
            }
        }

        public static void TriggerOnInternetConnectionDropped()
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(ExecuteOnInternetConnectionDropped);
        }

        /// <summary>
        /// Exceptions from handlers are caught and logged rather than propagated to the caller.
        /// </summary>
        private static void ExecuteOnInternetConnectionDropped()
        {
            if (OnInternetConnectionDropped != null)
            {
                try
                {
                    OnInternetConnectionDropped();    
                }
                catch (Exception ex)
                {
                    EvdaFenDebugTrace.TaggedError("HttpRequest", "OnInternetConnectionDropped", ex);
                }
                
            }
        }

        /// <summary>
        /// Loops forever: it runs one full test by forwarding its yields, waits
        /// ScheduledTestConnectionTimeOut seconds, then keeps waiting while fewer seconds than that
        /// have passed since LastTestedDateTime. For example, with a 10-second interval and a test
        /// that finished 4 seconds ago, it waits a further 6 seconds.
        /// </summary>
        private static IEnumerator ScheduledTestInternetConnectionEnumerator()
        {
            while (true)
            {                
                var enumerator = InternalTestInternetConnectionEnumerator();
                while (enumerator.MoveNext())
                {
                    yield return enumerator.Current;
                }

                yield return new ContinueAfterSeconds(ScheduledTestConnectionTimeOut);
                while (((DateTime.Now - LastTestedDateTime).TotalSeconds - ScheduledTestConnectionTimeOut) < 0)
                    yield return new ContinueAfterSeconds(ScheduledTestConnectionTimeOut - (float)(DateTime.Now - LastTestedDateTime).TotalSeconds);
            }
        }

        private static void ScheduledTestInternetConnection()
        {
        }

        public static void TestInternetConnection()
        {
            if (!IsInited)
                return;
        }

        public static void TestInternetConnectionNow()
        {

        }
    }

    /// <summary>
    /// Using HTTP GET to test internet connection.
    /// As we know some route is block by some carrier,
    /// several hosts are tried, but could be
    /// anything.
    /// </summary>
    public partial class HttpRequest
    {
        /// <summary>
        /// Keys are full URLs and values validate the response body. Init may replace this
        /// dictionary depending on CurrentLoadLocation.
        /// </summary>
        public static Dictionary<String, Predicate<String>> InternetConnectionTestUrls = new Dictionary<string, Predicate<string>>()
        {
            {ServerUrl + "connection_testing.txt", InternetConnectionCheckValidator}
        };

        /// <summary>
        /// Accepts any body that begins with "1", e.g. "1" or "1\n".
        /// </summary>
        private static Boolean InternetConnectionCheckValidator(String text)
        {
            return text.StartsWith("1");
        }
    }
}
