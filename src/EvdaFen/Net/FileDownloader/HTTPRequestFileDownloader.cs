/*
 * Downloads a URL over Http.Request into either a file or a caller-supplied stream, resuming after
 * the bytes already present by sending a Range header, and reports its progress through the base
 * class triggers. Download picks the file or the stream path. Both block the calling thread,
 * polling the request every millisecond until it finishes or Cancel sets State to Cancelled. A
 * second, stepwise API (SetupConnection, SetUrl, Connect, Execute, Close) works on the same
 * request object held in httpRequest, which every method here shares, so the order of calls
 * matters.
 */
using System;
using System.IO;
using Http;

using UnityEngine;
using System.Threading;

namespace EvdaFen.Net.FileDownloader
{
    /// <summary>
    /// Raised, or passed to TriggerOnError, for failed downloads; when Request recorded its own
    /// exception, that exception becomes the inner exception.
    /// </summary>
    public class HTTPRequestFileDownloaderException : Exception
    {
        public HTTPRequestFileDownloaderException()
        {

        }

        public HTTPRequestFileDownloaderException(string Message)
            : base(Message)
        {

        }

        public HTTPRequestFileDownloaderException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {

        }
    }

    public class HTTPRequestIOException : Exception
    {
        public HTTPRequestIOException()
        {

        }

        public HTTPRequestIOException(string Message)
            : base(Message)
        {

        }

        public HTTPRequestIOException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {

        }
    }

    /// <summary>
    /// Thrown from the headers callback in Download_ToFile when the status is not 200, 206 or 416.
    /// </summary>
    public class HTTPRequestStatusException : Exception
    {
        public HTTPRequestStatusException()
        {

        }

        public HTTPRequestStatusException(string Message)
            : base(Message)
        {

        }

        public HTTPRequestStatusException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {

        }
    }

    /// <summary>
    /// A file downloader implementation using Http.Request
    /// </summary>
    public class HTTPRequestFileDownloader : FileDownloader
    {
        /// <summary>
        /// Status of the last response, assigned only by Download_ToStream once a non-null response
        /// has arrived.
        /// </summary>
        public int HTTPStatusCode;

        /// <summary>
        /// Download_ToStream, Download_ToFile and SetupConnection replace this request, Connect
        /// creates it only when it is null, and Close sets it back to null.
        /// </summary>
        private Request httpRequest;

        public HTTPRequestFileDownloader()
        {

        }

        public HTTPRequestFileDownloader(string Url, string OutputPath)
            : base(Url, OutputPath)
        {

        }

        public HTTPRequestFileDownloader(string Url, System.IO.Stream OutputStream)
            : base(Url, OutputStream)
        {

        }

        /// <summary>
        /// Writes into OutputStream, which must be non-null and support Length and SetLength,
        /// appending after its current end. Failures are reported through TriggerOnError rather
        /// than thrown, and completion is raised only for statuses 200, 206 and 416.
        /// </summary>
        public void Download_ToStream()
        {
            httpRequest = new Request("GET", this.Url);
            httpRequest.acceptGzip = false;
            httpRequest.OutputStream = OutputStream;
            httpRequest.BufferSize = BufferSize;

            // Requests only the missing tail: a stream that already holds 1000 bytes sends
            // "bytes=1000-".
            string range = "bytes=";
            range += OutputStream.Length;
            range += "-";
            httpRequest.SetHeader("Range", range);

            httpRequest.OnHeadersReceived += (obj) =>
            {
                // A 200 means the server ignored the range and is sending the whole file, so the
                // bytes already held are discarded before the body is written.
                if (httpRequest.response.status == 200)
                {
                    OutputStream.SetLength(0);
                }
                if (string.IsNullOrEmpty(httpRequest.response.GetHeader("content-length")) == false)
                {
                    int size = 0;
                    int.TryParse(httpRequest.response.GetHeader("content-length"), out size);
                    // The total is the remaining size plus what is already held: 500 announced
                    // bytes after 1000 stored gives 1500. After a 200 the stream was just emptied,
                    // so the total equals content-length. A header that doesn't parse as an int
                    // leaves size at 0.
                    this.TotalLength = size + OutputStream.Length;
                }
            };

            httpRequest.OnProgress += (obj) =>
            {
                // Each progress callback overwrites both counters with the response's own figures,
                // replacing the total computed from the headers.
                DownloadedLength = httpRequest.response.Downloaded;
                TotalLength = httpRequest.response.TotalLength;
                TriggerOnProgressChanged();
            };

            httpRequest.Send();
            // Cancel sets State to Cancelled through TriggerOnCancelled, which is what lets this
            // loop stop before the request is done.
            while (!httpRequest.isDone && State != States.Cancelled)
            {
                Thread.Sleep(1);
            }

            if (State == States.Cancelled)
            {
                // A cancelled download leaves the stream as it is and raises nothing further here;
                // OnCancelled was already raised by Cancel.
                return;
            }

            if (httpRequest.exception != null)
            {
                TriggerOnError(new HTTPRequestFileDownloaderException("httpRequest.exception!", httpRequest.exception));
                return;
            }

            if (httpRequest.response == null)
            {
                // With no response the partial data is discarded, so a later attempt starts from
                // byte 0.
                OutputStream.SetLength(0);

                TriggerOnError(new HTTPRequestFileDownloaderException("Response is null"));
                return;
            }

            string errorMessage = string.Empty;
            HTTPStatusCode = httpRequest.response.status;
            switch (httpRequest.response.status)
            {
                case 200:
                    //don't throw errors!!! ok!
                    break;

                case 206:
                    //partial content
                    break;

                // For 304, 404 and other errors the error is raised and the method returns
                // without raising completion.
                case 304:
                    // This case empties the stream before raising the error, while the default
                    // case keeps the bytes already written.
                    OutputStream.SetLength(0);
                    errorMessage = string.Format("HTTP response error: {0} {1}", httpRequest.response.status, httpRequest.response.message + ":" + this.Url);
                    TriggerOnError(new HTTPRequestFileDownloaderException(errorMessage));
                    return;

                case 404:
                    OutputStream.SetLength(0);
                    errorMessage = string.Format("HTTP response error: {0} {1}", httpRequest.response.status, httpRequest.response.message + ":" + this.Url);

                    TriggerOnError(new HTTPRequestFileDownloaderException(errorMessage));
                    return;

                case 416:
                    //416 Requested Range Not Satisfiable
                    //File is already downloaded!
                    break;

                default:
                    errorMessage = string.Format("HTTP response error: {0} {1}", httpRequest.response.status, httpRequest.response.message + ":" + this.Url);
                    TriggerOnError(new HTTPRequestFileDownloaderException(errorMessage));
                    return;
            }

            // A response whose body arrived in bytes ends here: the stream is emptied, and neither
            // completion nor an error is raised.
            if (httpRequest.response.bytes != null)
            {
                OutputStream.SetLength(0);
                return;
            }
            if (httpRequest.response != null)
            {
                // One last progress event after the wait loop lets listeners see the final counts
                // before completion.
                TriggerOnProgressChanged();
            }
            TriggerOnComplete();
        }

        /// <summary>
        /// Writes into the file at OutputPath, creating it if it is absent and resuming after its
        /// existing length. Failures are thrown inside the try and funnelled into the single catch,
        /// which logs them, may delete the file and calls TriggerOnError.
        /// </summary>
        public void Download_ToFile()
        {
            this.TriggerOnBeforeStart();

            // Set only for failures where the partial file is discarded: no response, an in-memory
            // body, 304, 404 or another unexpected status. An exception recorded by the request
            // leaves the file in place for a later resume.
            var deleteIncompleteFile = false;
            try
            {
                using (var outputFileStream = new FileStream(this.OutputPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    httpRequest = new Request("GET", this.Url);
                    httpRequest.acceptGzip = false;
                    httpRequest.OutputStream = outputFileStream;

                    // Moving to the end of the file makes received bytes append instead of
                    // overwriting the prefix already on disk.
                    outputFileStream.Seek(outputFileStream.Length, SeekOrigin.Begin);

                    string range = "bytes=";
                    range += outputFileStream.Length;
                    range += "-";

                    httpRequest.SetHeader("Range", range);

                    httpRequest.OnHeadersReceived += (httprequest) =>
                    {
                        var response = (httprequest as Request).response;
                        if (response != null)
                        {
                            switch (response.status)
                            {
                                case 200:
                                    //don't throw errors!!! ok
                                    outputFileStream.SetLength(0);
                                    break;

                                case 206:
                                    //partial content
                                    break;

                                case 416:
                                    //416 Requested Range Not Satisfiable
                                    //File is already downloaded!
                                    break;

                                // Any status other than 200, 206 or 416 aborts from inside the
                                // headers callback.
                                default:
                                    throw new HTTPRequestStatusException("Status Code:" + response.status + ":" + response.message);
                            }
                        }
                    };

                    httpRequest.OnProgress += (obj) =>
                    {
                        DownloadedLength = httpRequest.response.Downloaded;
                        TotalLength = httpRequest.response.TotalLength;
                        TriggerOnProgressChanged();
                    };

                    httpRequest.Send();
                    // The state becomes Connecting only after the request has been sent.
                    TriggerOnAfterStart();

                    while (!httpRequest.isDone && State != States.Cancelled)
                    {
                        Thread.Sleep(1);
                    }

                    if (State == States.Cancelled)
                    {
                        // Returning from inside the using block still closes the file, keeping the
                        // bytes written so far.
                        return;
                    }

                    if (httpRequest.exception != null)
                    {
                        throw new HTTPRequestFileDownloaderException("httpRequest.exception!", httpRequest.exception);
                    }
                    if (httpRequest.response == null)
                    {
                        deleteIncompleteFile = true;
                        throw new HTTPRequestFileDownloaderException("Response is null");
                    }

                    if (httpRequest.response.bytes != null)
                    {
                        deleteIncompleteFile = true;
                        throw new HTTPRequestFileDownloaderException("Response is not empty");
                    }

                    string errorMessage = string.Empty;
                    switch (httpRequest.response.status)
                    {
                        case 200:
                            //don't throw errors!!! ok
                            break;

                        case 206:
                            //partial content
                            break;

                        case 304:
                            deleteIncompleteFile = true;
                            errorMessage = string.Format("HTTP response error: {0} {1}", httpRequest.response.status, httpRequest.response.message + ":" + this.Url);
                            throw new HTTPRequestFileDownloaderException(errorMessage);

                        case 404:
                            deleteIncompleteFile = true;
                            errorMessage = string.Format("HTTP response error: {0} {1}", httpRequest.response.status, httpRequest.response.message + ":" + this.Url);
                            throw new HTTPRequestFileDownloaderException(errorMessage);

                        case 416:
                            //416 Requested Range Not Satisfiable
                            //File is already downloaded!
                            break;

                        default:
                            deleteIncompleteFile = true;
                            errorMessage = string.Format("HTTP response error: {0} {1}", httpRequest.response.status, httpRequest.response.message + ":" + this.Url);
                            throw new HTTPRequestFileDownloaderException(errorMessage);
                    }

                    if (httpRequest.response != null)
                    {
                        TriggerOnProgressChanged();
                    }
                }

                // Raised after the using block, so the file is already closed when listeners react
                // to completion.
                TriggerOnComplete();

            }
            catch (Exception ex)
            {
                // A failed delete is only logged, so the original error still reaches
                // TriggerOnError.
                if (deleteIncompleteFile && File.Exists(this.OutputPath))
                {
                    try { File.Delete(this.OutputPath); }
                    catch (Exception exDelete) { Debug.LogException(exDelete); }
                }
                UnityEngine.Debug.Log("Url error:" + ex.Message + ":" + this.Url);
                TriggerOnError(ex);
            }
        }

        /// <summary>
        /// Routes by what is set. With neither OutputPath nor OutputStream it logs an exception and
        /// returns, leaving State at Start. With only a stream it runs Download_ToStream. Whenever
        /// OutputPath is set the file path is used, even if a stream is also set.
        /// </summary>
        public override void Download()
        {
            this.TriggerOnBeforeStart();

            if (string.IsNullOrEmpty(this.OutputPath) == true
                && this.OutputStream == null)
            {
                var ex = new Exception("DownloadException:OutputPath is null!");
                UnityEngine.Debug.LogException(ex);
                return;
            }
            else if (this.OutputStream != null && string.IsNullOrEmpty(this.OutputPath) == true)
            {
                this.Download_ToStream();
            }

            if (string.IsNullOrEmpty(this.OutputPath) == true)
            {
                return;
            }

            this.Download_ToFile();
        }

        /// <summary>
        /// Stops the live request if there is one, then raises OnCancelled. The resulting Cancelled
        /// state ends the wait loops in Download_ToStream and Download_ToFile, which then return
        /// without raising further events.
        /// </summary>
        public override void Cancel()
        {
            if (this.httpRequest != null)
                this.httpRequest.Cancel();

            this.TriggerOnCancelled();
        }

        /// <summary>
        /// First step of the stepwise API: creates a request with only a method and wires its
        /// progress and completion to the base triggers. SetUrl, Connect and Execute then all act
        /// on the request made here.
        /// </summary>
        public void SetupConnection()
        {
            httpRequest = new Request("GET");
            httpRequest.acceptGzip = false;
            httpRequest.OutputStream = OutputStream;

            httpRequest.OnProgress += (theObj) =>
            {
                DownloadedLength = httpRequest.response.Downloaded;
                TotalLength = httpRequest.response.TotalLength;
                TriggerOnProgressChanged();
            };

            httpRequest.OnComplete += (theObj) =>
            {
                TriggerOnComplete();
            };
        }

        /// <summary>
        /// httpRequest must already exist, so SetupConnection or Connect has to run first.
        /// </summary>
        public void SetUrl(string url)
        {
            Url = url;
            this.httpRequest.SetUri(url);
        }

        /// <summary>
        /// Connects to fetch TotalLength
        /// </summary>
        public void Connect()
        {
            // Lets Connect run without SetupConnection; a request made here gets only a progress
            // handler and no OnComplete handler.
            if (this.httpRequest == null) // just to make sure
            {
                httpRequest = new Request("GET");
                httpRequest.acceptGzip = false;
                httpRequest.OutputStream = OutputStream;

                httpRequest.OnProgress += (theObj) =>
                {
                    UnityEngine.Debug.Log("HttpRequest filedownloader progress connect");
                    DownloadedLength = httpRequest.response.Downloaded;
                    TotalLength = httpRequest.response.TotalLength;
                    TriggerOnProgressChanged();
                };
            }

            // Blocks until the connection work item finishes.
            var work = this.httpRequest.Connect();
            work.GetResult();
        }

        public Amib.Threading.IWorkItemResult Execute(bool async = false)
        {
            // Returns the work item in both modes; with async true the counters change only
            // through the OnProgress handler.
            var work = this.httpRequest.SendRequest(false);
            if (!async)
            {
                work.GetResult();
                //set these just in case that the time to get request's value is faster than
                //the next Update OnProgress in downloadManager
                TotalLength = httpRequest.response.TotalLength;
                DownloadedLength = httpRequest.response.TotalLength;
            }
            return work;
        }

        public void Execute_Blocking()
        {
            // Sends on the calling thread. The counters change only through the OnProgress
            // handler.
            this.httpRequest.SendRequest_Blocking(false);
        }

        /// <summary>
        /// Closes the connection and drops the request, so SetupConnection is needed again before
        /// SetUrl or Execute, since both use httpRequest.
        /// </summary>
        public void Close()
        {
            httpRequest.CloseConnection();
            httpRequest = null;
        }
    }
}
