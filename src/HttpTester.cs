/*
 * Exercises HTTP requests and file downloads from Unity context-menu entries, timing them with
 * Stopwatch and logging the results. Most tests queue work onto one lazily created SmartThreadPool
 * held in STP, then either block on GetResult or, in the coroutine variants, poll the work item
 * once per frame. The downloader tests follow one pattern: a MemoryStream receives the body,
 * lambdas hooked to OnError set a local Error flag and decrement Retry, and the calling loop reads
 * those locals after the work item ends to decide whether to retry, advance or stop. GetGlobalIP
 * instead maps the IP address returned by an HTTP request to a country row in a local SQLite
 * database.
 */
using Amib.Threading;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Net;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using UnityEngine;
using ms = System.Diagnostics;
using EvdaFen.Net.FileDownloader;
using SQLite;
using EvdaFen;
using EvdaFen.Data;

public class HttpTester : MonoBehaviour
{
    public Material TargetMaterial;
	private SmartThreadPool _stp=null;
	/// <summary>
	/// Created on first access and then reused by every test that queues work. It runs at most 4
	/// workers at lowest priority and keeps at least 1, retires idle workers after 10000 ms, and
	/// sends exceptions thrown inside work items to Debug.LogException.
	/// </summary>
	private SmartThreadPool STP
	{
		get
		{
			if (_stp == null)
			{
				var stpStartInfo = new STPStartInfo();
				stpStartInfo.IdleTimeout = 10000;
				stpStartInfo.MaxWorkerThreads = 4;
				stpStartInfo.MinWorkerThreads = 1;
				stpStartInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;

				_stp = new SmartThreadPool(stpStartInfo);
                _stp.ExceptionDelegate += Debug.LogException;
			}
			
			return _stp;
		}
	}


    void Start()
    {
        
    }

    void Update()
    {

    }

    public void InitAmiThreading()
    {
        
    }

	/// <summary>
	/// Queues ten requests and returns at once without waiting for them. Because the pool caps
	/// workers at 4, at most four requests run together while the rest wait in the queue.
	/// </summary>
	[ContextMenu("TestTaskWaitSystem")]
	public void TestTaskWaitSystem()
	{
		
		Debug.Log("Starting");
		int Count = 10;
		IWorkItemResult[] res = new IWorkItemResult[Count];
		for (int i=0;i<Count;i++)
		{
			int UsedID = i;
			IWorkItemResult workItemResult = STP.QueueWorkItem(()=>
			{
					var sw = new ms.Stopwatch();
					sw.Start();

					Http.AsyncHttpRequest http = new Http.AsyncHttpRequest();
					http.Main(null);
					sw.Stop();
					return;

			});
            res[i] = workItemResult;
		}
	}

    /// <summary>
    /// Runs the same request as each TestTaskWaitSystem item, but on the calling thread, so the
    /// logged ticks and milliseconds cover the whole call.
    /// </summary>
    [ContextMenu("TestOne")]
    public void TestOne()
    {
        var sw = new ms.Stopwatch();
        sw.Start();

        Http.AsyncHttpRequest http = new Http.AsyncHttpRequest();
        http.Main(null);
        sw.Stop();
        Debug.Log("Done:"+sw.ElapsedTicks+":"+sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Fetches the IP address as plain text, converts it to a number, and looks that number up in
    /// the Country table. Everything runs on the calling thread.
    /// </summary>
    [ContextMenu("Test GlobalIP")]
    public void GetGlobalIP()
    {
        Http.Request request = null;
        uint UsedAddress=0;
        Country HitCountry = null;
		long el1 = 0;
        var sw = new ms.Stopwatch();
        sw.Start();

        using (var ms = new MemoryStream())
        {
            {
                request = new Http.Request("GET", "http://icanhazip.com/");
                request.acceptGzip = false;
                request.OutputStream = ms;

                request.Send();
                // Holds the calling thread until the request reports done, polling every
                // millisecond. el1 then records the request time apart from the database lookup.
                while (!request.isDone)
                {
                    Thread.Sleep(1);
                }
                el1 = sw.ElapsedMilliseconds;

                byte[] tempData = ms.ToArray();
                // UTF8Encoding.ASCII is the inherited Encoding.ASCII. The text is trimmed so that
                // surrounding whitespace does not reach IPAddress.Parse.
                string IPString = UTF8Encoding.ASCII.GetString(tempData);
                IPString = IPString.Trim();

                var testip = IPAddress.Parse(IPString);
                byte[] testIP = testip.GetAddressBytes();
                Array.Reverse(testIP);

                UsedAddress = BitConverter.ToUInt32(testIP, 0);
                SQLiteConnection sqlCon = null;
                string RelativeDBPath = FileUtils.AppDirAbsolutePath("LocalData/SecureDocuments/geocountry.db");
                SQLiteOpenFlags Flags = 0;

                // ReadWrite with Create opens the file, or creates it if it is absent. FullMutex
                // serializes use of the connection across threads.
                Flags =
                    SQLiteOpenFlags.ReadWrite |
                    SQLiteOpenFlags.Create |
                    SQLiteOpenFlags.FullMutex;

                sqlCon = new SQLiteConnection(RelativeDBPath, Flags);

                // Picks the row whose StartIP_Int to EndIP_Int range contains the address, with
                // both ends inclusive. First throws if no row matches, so HitCountry is non-null
                // by the time the log below runs.
                HitCountry = sqlCon.Table<Country>().Where(x => UsedAddress >= x.StartIP_Int && UsedAddress <= x.EndIP_Int).First();

            }
        }
        sw.Stop();

        Debug.Log("Time:" + sw.ElapsedMilliseconds);
		Debug.Log("Elapsed1:"+el1);
        Debug.Log("Your global country:" + HitCountry.ShortCode + ":" + HitCountry.LongCode);
        
    }

    [ContextMenu("Toggle Network status")]
    public void ToggleNetworkStatus()
    {
    }

    /// <summary>
    /// Maps rows of the Country table. Only the two integer bounds take part in the lookup, and
    /// ShortCode and LongCode are what gets logged.
    /// </summary>
    [SQLite.Table("Country")]
    class Country : IDataAccessObject
    {
        [SQLite.Column("StartIP")]
        public string StartIP { get; set; }
        [SQLite.Column("EndIP")]
        public string EndIP { get; set; }
        [SQLite.Column("StartIP_Int")]
        public UInt32 StartIP_Int { get; set; }
        [SQLite.Column("EndIP_Int")]
        public UInt32 EndIP_Int { get; set; }
        [SQLite.Column("ShortCode")]
        public string ShortCode { get; set; }
        [SQLite.Column("LongCode")]
        public string LongCode { get; set; }
    }


    /// <summary>
    /// Downloads one file into a MemoryStream on a pool thread while the calling thread blocks in
    /// GetResult. The worker logs its own timing and byte count, and the caller logs how long it
    /// waited.
    /// </summary>
    [ContextMenu("Test HttpFile Request")]
    public void TestHttpFileRequest()
    {
        string path;

        IWorkItemResult workResult = STP.QueueWorkItem(() => 
        {
            path = "http://textures.example/images/download/tex/synth/synth02.jpg";
            long Downloaded = 0;
            long elapsed = 0;
            {
                var mySW = new ms.Stopwatch();
                mySW.Start();
                path = "http://ugc.evdafen.com/omg/contest_acp/20723/user_1035_.jpg";
                path = "http://fractals.example/fractals/fractals/08/Fireworks.jpg";
                MemoryStream iStream = new MemoryStream();
                // Both handlers are attached before Download, so either outcome reaches the
                // logging methods below.
                HTTPRequestFileDownloader http = new HTTPRequestFileDownloader(path, iStream);
                http.OnError += Http_OnError;
                http.OnComplete += Http_OnComplete;
                http.Download();
                Downloaded = mySW.ElapsedMilliseconds;
                mySW.Stop();
                Debug.Log("sw:" + mySW.ElapsedMilliseconds + ":" + Downloaded + ":" + elapsed + ":" + iStream.Length);
            }

        }
        );

        ms.Stopwatch myStopWatch = new ms.Stopwatch();
        myStopWatch.Start();
        // Blocks the calling thread until the queued lambda returns.
        workResult.GetResult();
        myStopWatch.Stop();
        Debug.Log("Done waiting!:" + myStopWatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Logs only; the downloader and its stream are left as they are.
    /// </summary>
    private void Http_OnComplete(EvdaFen.Net.FileDownloader.IFileDownloader downloader)
    {
        Debug.Log("http Filedownloader onComplete");
    }

    private void Http_OnError(EvdaFen.Net.FileDownloader.IFileDownloader downloader, System.Exception error)
    {
        Debug.Log("http Filedownloader onError:" + error);
    }

    /// <summary>
    /// Retries one download until an attempt succeeds or 30 failures are spent. Each attempt gets a
    /// new downloader but the same MemoryStream, so bytes written by earlier attempts stay in the
    /// stream. Each attempt runs on the pool while the calling thread blocks on GetResult.
    /// </summary>
    [ContextMenu("Test memory stream continuation")]
    public void DLWithContinuation()
    {
        string path = "http://fractals.example/fractals/fractals/08/Fireworks.jpg";
        path = "http://ugc.evdafen.com/omg/contest_acp/20723/user_1035_.jpg";
        path = "http://bundles.evdafen.com/omg/bundles/2.63/05a4d1b0/animation-1.bun";
        path = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.99/e26a7604/animation-1.bun";

        MemoryStream ms = new MemoryStream();
        bool TraceBreak = false;
        int Retry = 30;
        Debug.Log("DL with continuation");

        IWorkItemResult workResult;

        while (TraceBreak==false)
        { 
            bool Error = false;

            HTTPRequestFileDownloader http =
                new HTTPRequestFileDownloader(path, ms);
            http.BufferSize = 1024 * 128;


            // These handlers capture the loop's locals. OnError marks this attempt as failed and
            // spends one retry, and the loop reads both values after GetResult returns.
            http.OnComplete += (theobj) =>
            {
                Debug.Log("OnComplete:" + Retry+":"+ms.Length);
            };

            http.OnError += (theobj,exc) =>
            {
                Debug.Log("OnError:" + ms.Length);
                Error = true;
                Retry--;
            };

            http.OnProgressChanged += (theobj) =>
            {
                Debug.Log("On Progress:" + theobj.Progress);
                Debug.Log("On Progress(Bytes):" + theobj.DownloadedLength + "/" + theobj.TotalLength);

            };

            workResult = STP.QueueWorkItem(() =>
            {
                http.Download();
            }
            );
            workResult.GetResult();
            Debug.Log("Content length:" + http.TotalLength);

            // The loop ends after a clean attempt or once Retry reaches 0. Starting at 30, thirty
            // failing attempts bring it to 0 and set TraceBreak. A stream whose length equals
            // TotalLength breaks out at once, even after a failed attempt.
            if ((Error == false) || (Retry == 0))
            {
                TraceBreak = true;
            }

            if (ms.Length==http.TotalLength)
            {
                break;
            }
            Debug.Log(ms.Length+":"+http.TotalLength);
        }

        Debug.Log("Finally done!!!:" + Retry+":"+ms.Length);
    }

    /// <summary>
    /// Downloads fourteen bundles in order, eight animation files and then six boutique files, with
    /// a new downloader per file. It yields each frame while the pool works, so the main thread
    /// keeps running. At the end it logs elapsed milliseconds, total bytes and MB/s.
    /// </summary>
    IEnumerator DLCoroutine_Performance()
    {
        string path = "http://fractals.example/fractals/fractals/08/Fireworks.jpg";
        path = "http://ugc.evdafen.com/omg/contest_acp/20723/user_1035_.jpg";
        path = "http://bundles.evdafen.com/omg/bundles/2.63/05a4d1b0/animation-1.bun";

        List<string> Paths = new List<string>();

        for (int i = 1; i <= 8; i++)
        {
            string DynFile = "animation-" + i + ".bun";
            path = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.63/05a4d1b0/";
            Paths.Add(path + DynFile);
        }

        for (int i = 1; i <= 6; i++)
        {
            string DynFile = "boutique-assetbundles-" + i + "-ggl.bun";
            path = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.63/05a4d1b0/";
            Paths.Add(path + DynFile);
        }
        

        MemoryStream ms = new MemoryStream();
        bool TraceBreak = false;
        int Retry = 30;
        int count = 0;

        long TotalDownloaded = 0;

        ms.Stopwatch sw = new ms.Stopwatch();
        sw.Start();

        while (TraceBreak == false)
        {
            bool Error = false;

            HTTPRequestFileDownloader http =
                new HTTPRequestFileDownloader(Paths[count], ms);
            http.OnComplete += (theobj) =>
            {
            };

            http.OnError += (theobj, exc) =>
            {
                Error = true;
                Retry--;
            };

            IWorkItemResult res = STP.QueueWorkItem(() =>
            {
                http.Download();
            }
            );

            // Polls once per frame instead of calling GetResult, which would stall the frame. A
            // cancelled item also ends the wait.
            while (res.IsCompleted == false && res.IsCanceled == false)
            {
                yield return null;
            }

            // A file counts as done when its attempt raised no error or the shared retry budget is
            // spent. Its bytes are then added to the total and the stream is emptied for the next
            // file. Retry is not reset per file, so once it reaches 0 every later file advances
            // after a single attempt.
            if ((Error == false) || (Retry <= 0))
            {
                count++;
                TotalDownloaded += ms.Length;
                ms.SetLength(0);
                if (count >= Paths.Count)
                {
                    TraceBreak = true;
                }
            }

            // Any status from 300 to 599 stops the whole run instead of retrying. That file's
            // bytes were counted only if the attempt was treated as done above.
            if (http.HTTPStatusCode >= 300 && http.HTTPStatusCode <= 599)
            {
                Debug.Log("WE have an error!!!!:" + http.HTTPStatusCode);
                break;
                //If we have an error, no use trying again
            }
        }
        sw.Stop();
        // Bytes are converted to megabytes and divided by seconds. For example, 5,000,000 bytes in
        // 2000 ms gives 5 / 2 = 2.5 MB/s.
        float MBs = (TotalDownloaded / 1e6f) / ((float)sw.ElapsedMilliseconds / 1000f);
        Debug.Log("Old:" + sw.ElapsedMilliseconds + ":" + TotalDownloaded + ":" + MBs);
    }

    /// <summary>
    /// Single-file version of the retry loop that waits frame by frame. It stops on a clean
    /// attempt, when retries run out, when the stream is complete, or on an HTTP status from 300 to
    /// 599.
    /// </summary>
    IEnumerator DLCoroutine()
    {
        string path = "http://fractals.example/fractals/fractals/08/Fireworks.jpg";
        path = "http://ugc.evdafen.com/omg/contest_acp/20723/user_1035_.jpg";
        path = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.63/05a4d1b0/animation-1.bun";

        MemoryStream ms = new MemoryStream();
        bool TraceBreak = false;
        int Retry = 30;
        IWorkItemResult res;

        while (TraceBreak == false)
        {
            bool Error = false;

            HTTPRequestFileDownloader http =
                new HTTPRequestFileDownloader(path, ms);

            http.OnComplete += (theobj) =>
            {
                Debug.Log("OnComplete:" + Retry + ":" + ms.Length);
            };

            http.OnError += (theobj, exc) =>
            {
                Debug.Log("OnError:" + ms.Length+":"+exc);
                Error = true;
                Retry--;
            };

            res = STP.QueueWorkItem(() =>
            {
                http.Download();
            }
            );

            while (res.IsCompleted == false && res.IsCanceled == false)
            {
                yield return null;
            }

            Debug.Log("Content length:" + http.TotalLength);

            if ((Error == false) || (Retry == 0))
            {
                TraceBreak = true;
            }

            // The TotalLength > 0 test keeps a zero-byte stream from counting as complete when
            // TotalLength is also 0.
            if (ms.Length == http.TotalLength && http.TotalLength>0)
            {
                break;
            }
            Debug.Log(ms.Length + ":" + http.TotalLength);

            if (http.HTTPStatusCode >= 300 && http.HTTPStatusCode <= 599)
            {
                Debug.Log("WE have an error!!!!:" + http.HTTPStatusCode);
                break;
            }
        }

        Debug.Log("Finally done!!!:" + Retry + ":" + ms.Length);
    }

    /// <summary>
    /// Hands DLCoroutine to this component's coroutine scheduler, so the download is awaited frame
    /// by frame rather than blocking.
    /// </summary>
    [ContextMenu("DL using coroutine")]
    public void DLUsingCoroutine()
    {
        StartCoroutine(DLCoroutine());
    }

    /// <summary>
    /// Fetches all fourteen bundle URLs with one downloader: it connects once, runs Execute per
    /// URL, and switches URLs with SetUrl. It runs on the calling thread, which TestHttpPipeline
    /// places on a pool worker, and its result log is prefixed New.
    /// </summary>
    public void DLCoroutine2()
    {
        Debug.Log("Executing blocking call loop");
        string path = "http://fractals.example/fractals/fractals/08/Fireworks.jpg";
        path = "http://ugc.evdafen.com/omg/contest_acp/20723/user_1035_.jpg";
        path = "http://bundles.evdafen.com/omg/bundles/2.63/05a4d1b0/animation-1.bun";

        MemoryStream ms = new MemoryStream();
        bool TraceBreak = false;
        int Retry = 30;
        List<string> Paths = new List<string>();

        for (int i = 1; i <= 8;i++)
        {
            string DynFile = "animation-" + i + ".bun";
            path = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.63/05a4d1b0/";
            Paths.Add(path+DynFile);
        }

        for (int i = 1; i <= 6; i++)
        {
            string DynFile = "boutique-assetbundles-"+i+"-ggl.bun";
            path = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.63/05a4d1b0/";
            Paths.Add(path + DynFile);
        }


        ms.Stopwatch sw = new ms.Stopwatch();
        sw.Start();

        int count = 0;
        {
            bool Error = false;

            HTTPRequestFileDownloader http =
                new HTTPRequestFileDownloader();
            http.OutputStream = ms;

            http.OnComplete += (theobj) =>
            {
                Console.WriteLine("OnComplete:" + http.Url);
            };

            http.OnError += (theobj, exc) =>
            {
                Error = true;
                Retry--;
            };


            http.OnProgressChanged += (theobj) =>
            {
                Console.WriteLine("OnProgress changed:"+theobj.Progress+":"+theobj.Url);
            };

            // The pipeline tests below use the same setup order: SetupConnection, then SetUrl,
            // then Connect, before any Execute.
            http.SetupConnection();
            http.SetUrl(Paths[count]);
            http.Connect();

            long TotalDownloaded = 0;

            while (true)
            {
                http.Execute();
                // DownloadedLength is read after each Execute and summed. ms is truncated between
                // files, so the stream holds only the current file.
                TotalDownloaded += http.DownloadedLength;
                Console.WriteLine("Done:" + count);
                // count starts at 0 with Paths[0] already set. After the fourteenth Execute, count
                // becomes 14, which equals Paths.Count, and the loop exits.
                count++;
                if (count < Paths.Count)
                {
                    ms.SetLength(0);
                    http.SetUrl(Paths[count]);
                }
                else
                    break;
            }
            http.Close();
            sw.Stop();
            // Same MB/s formula as the per-file coroutine, so the New and Old log lines can be
            // compared.
            float MBs = (TotalDownloaded / 1e6f)/((float)sw.ElapsedMilliseconds/1000f);
            Debug.Log("New!!!:" + sw.ElapsedMilliseconds+":"+TotalDownloaded+":"+MBs);
        }
    }

    /// <summary>
    /// Runs the blocking DLCoroutine2 on a pool worker while the calling thread waits in GetResult
    /// between the Waiting and Done logs.
    /// </summary>
    [ContextMenu("Test http pipeline")]
    public void TestHttpPipeline()
    {
        var mcm = Http.Request.SmartThreadPool;

        var res = STP.QueueWorkItem(() =>
        {
            DLCoroutine2();
        }
        );
        Debug.Log("Waiting");
        res.GetResult();
        Debug.Log("Done");
    }

    /// <summary>
    /// Starts the per-file downloader coroutine, whose result log is prefixed Old.
    /// </summary>
    [ContextMenu("DL old perf test")]
    public void TestOldHttp()
    {
        StartCoroutine(DLCoroutine_Performance());
    }


    /// <summary>
    /// Downloads one bundle on the calling thread with the same setup sequence as DLCoroutine2,
    /// finishing with Execute(true).
    /// </summary>
    [ContextMenu("Test pipeline downloader")]
    public void TestPipelineDownloader()
    {
        string path = String.Empty;

        path = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.63/05a4d1b0/animation-1.bun";

        MemoryStream ms = new MemoryStream();

        HTTPRequestFileDownloader http =
                new HTTPRequestFileDownloader();
        http.OutputStream = ms;

        http.OnComplete += (theobj) =>
        {
            Debug.Log("HTTPFileDownloader OnComplete:" + theobj.Url);
        };

        http.OnError += (theobj, exc) =>
        {
            Debug.Log("OnError");
        };


        http.OnProgressChanged += (theobj) =>
        {
            Debug.Log("HTTPFileDownloader OnProgress:" + theobj.Progress);
        };

        http.SetupConnection();
        http.SetUrl(path);
        http.Connect();
        http.Execute(true);

        Debug.Log("Done Test");
    }

    /// <summary>
    /// Same as TestPipelineDownloader except that Execute_Blocking performs the download.
    /// </summary>
    [ContextMenu("Test pipeline downloader(Sync)")]
    public void TestPipelineDownloader_Sync()
    {
        string path = String.Empty;

        path = EvdaFen.Net.HttpRequest.ServerUrl + "bundles/2.63/05a4d1b0/animation-1.bun";

        MemoryStream ms = new MemoryStream();

        HTTPRequestFileDownloader http =
                new HTTPRequestFileDownloader();
        http.OutputStream = ms;

        http.OnComplete += (theobj) =>
        {
            Debug.Log("HTTPFileDownloader OnComplete:" + theobj.Url);
        };

        http.OnError += (theobj, exc) =>
        {
            Debug.Log("OnError");
        };


        http.OnProgressChanged += (theobj) =>
        {
            Debug.Log("HTTPFileDownloader OnProgress:" + theobj.Progress);
        };

        http.SetupConnection();
        http.SetUrl(path);
        http.Connect();
        http.Execute_Blocking();

        Debug.Log("Done Test");
    }
}
