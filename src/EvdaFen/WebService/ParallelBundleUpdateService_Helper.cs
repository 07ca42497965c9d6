/*
 * Orders, tracks and schedules bundle downloads for the parallel bundle update service. Three
 * comparers share one static rule, CompareBundleFileDownloadProgress: higher priority first, taken
 * from the "general" BundleUpdateInfo, then lower OrderId. The statistics collector turns launch
 * and download progress into analytics events and moves every report onto the Unity main thread
 * before raising LogEvent. Requests are cached by tag set in the request manager, and a multi-tag
 * request makes the service's manager also create one single-tag request per tag, whose progress
 * events feed the collector. ParallelBundleUpdateServiceThreadManager.Instantiate must run before
 * any work is started on its thread pools.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Security;

using UnityEngine;

using Amib.Threading;
using WorkItemPriority = Amib.Threading.WorkItemPriority;

using EvdaFen.WebService;
using EvdaFen.Net;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Threading;

namespace EvdaFen.WebService
{
    /// <summary>
    /// Sorts bundle file names by looking up each name's download progress and then applying the
    /// shared priority-then-order rule.
    /// </summary>
    public class BundleFilenameDownloadProgressComparer : IComparer<string>
    {
        private ParallelBundleUpdateService ParallelBundleUpdateService;

        public BundleFilenameDownloadProgressComparer(ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            this.ParallelBundleUpdateService = ParallelBundleUpdateService;
        }

        public int Compare(string filename1, string filename2)
        {
            var p1 = ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(filename1, null, null);
            var p2 = ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(filename2, null, null);

            return BundleDownloadProgressComparer.CompareBundleFileDownloadProgress(p1, p2, ParallelBundleUpdateService);
        }
    }

    /// <summary>
    /// Compares progress objects directly with the same static rule used by the file name and
    /// extraction comparers.
    /// </summary>
    public class BundleDownloadProgressComparer : IComparer<BundleFileDownloadProgress>
    {
        private ParallelBundleUpdateService ParallelBundleUpdateService;

        public BundleDownloadProgressComparer(ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            this.ParallelBundleUpdateService = ParallelBundleUpdateService;
        }

        public int Compare(BundleFileDownloadProgress p1, BundleFileDownloadProgress p2)
        {
            return BundleDownloadProgressComparer.CompareBundleFileDownloadProgress(p1, p2, ParallelBundleUpdateService);
        }

        /// <summary>
        /// Higher Priority sorts first, then lower OrderId. Example: priorities 5 and 2 give 5
        /// &lt;= 2 false, so -1, and the priority-5 file comes first in an ascending sort.
        /// Priorities are used only when both files are found; if either lookup returns null,
        /// OrderId alone decides.
        /// </summary>
        public static int CompareBundleFileDownloadProgress(BundleFileDownloadProgress p1, BundleFileDownloadProgress p2, ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            // Priorities always come from the "general" BundleUpdateInfo, whichever tag a file was
            // requested under.
            BundleUpdateInfo bundleUpdateInfo = BundleUpdateInfo.GetOrCreate(ParallelBundleUpdateService, "general", null);
            BundleFileInfo bundleFile1 = bundleUpdateInfo.GetBundleInfo(p1.FileName);
            BundleFileInfo bundleFile2 = bundleUpdateInfo.GetBundleInfo(p2.FileName);

            if (bundleFile1 != null && bundleFile2 != null)
            {
                if (bundleFile1.Priority != bundleFile2.Priority)
                {
                    // Returning 1 when p1's priority is lower places p1 after p2.
                    return bundleFile1.Priority <= bundleFile2.Priority ? 1 : -1;
                }
            }

            // Equal OrderIds, as when a progress is compared with itself, return 0.
            return p1.OrderId.CompareTo(p2.OrderId);
        }
    }

    /// <summary>
    /// Orders extraction tasks by their BundleFileDownloadProgress, so extraction follows the same
    /// priority and queue order as downloading.
    /// </summary>
    public class BundleFileExtractionTaskComparer : IComparer<BundleFileExtractionTask>
    {
        private ParallelBundleUpdateService ParallelBundleUpdateService;

        public BundleFileExtractionTaskComparer(ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            this.ParallelBundleUpdateService = ParallelBundleUpdateService;
        }

        public int Compare(BundleFileExtractionTask t1, BundleFileExtractionTask t2)
        {
            return BundleDownloadProgressComparer.CompareBundleFileDownloadProgress(t1.BundleFileDownloadProgress, t2.BundleFileDownloadProgress, ParallelBundleUpdateService);
        }
    }


    /// <summary>
    /// Parallel bundle update service statistics collector.
    /// 
    /// An instance of this class should be attached to a ParallelBundleUpdateService instance.
    /// </summary>
    public class BundleUpdateServiceStatisticsCollector
    {
        /// <summary>
        /// Used only for statistics reports. The request and stream classes use a different
        /// ProgressState type, which has values such as Downloading, Extracting and Moving.
        /// </summary>
        public enum ProgressState
        {
            Idle,
            Queued,
            Start,
            Progress,
            Complete,
            Error
        }

        /// <summary>
        /// Sent as the "stage" string of Launch events.
        /// </summary>
        public enum LaunchStage
        {
            Idle,
            Init,
            Setup,
            CheckForUpdate,
            InitialBundle,
            ContentUpdate,
            EnterGame
        }

        /// <summary>
        /// Every event name is prefixed, so "Launch" is sent as "PBUS:Launch".
        /// </summary>
        private const string EventNameFormat = "PBUS:{0}";

        private ParallelBundleUpdateService ParallelBundleUpdateService;

        /// <summary>
        /// Because this logger is named Debug, it hides UnityEngine.Debug inside the class, so
        /// Unity's logger has to be written fully qualified.
        /// </summary>
        protected BundleUpdateServiceDebugLogger Debug;

        public event Action<string, Dictionary<string, object>> LogEvent;

        /// <summary>
        /// Set after the first missing-handler warning so that warning appears only once. Setting
        /// it beforehand silences it entirely.
        /// </summary>
        public bool NoWarning;


        /// <summary>
        /// One stopwatch per timed name, such as "Launch" or "Bundle:" plus a tag. It is only read
        /// from the main thread, because GetDuration is reached only through the queued Impl
        /// methods.
        /// </summary>
        private Dictionary<string, System.Diagnostics.Stopwatch> stopwatches;

        public BundleUpdateServiceStatisticsCollector(ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            stopwatches = new Dictionary<string, System.Diagnostics.Stopwatch>();

            this.ParallelBundleUpdateService = ParallelBundleUpdateService;

            Debug = new BundleUpdateServiceDebugLogger(this);

            return;
        }


        /// <summary>
        /// Adds device, screen and network fields to every event and then raises LogEvent. Shared
        /// keys are written with the indexer, so they overwrite any caller value, except
        /// "downloader", which is kept when the caller already set it. Events are dropped when no
        /// internet connection is reported, and an exception from a handler is logged as a warning
        /// instead of being thrown.
        /// </summary>
        private void InternalLogEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            // Local device time, including its UTC offset.
            parameters["local_log_time"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz");
            parameters["system_memory"] = SystemInfo.SystemMemorySize;
            parameters["screen_width"] = Screen.width;
            parameters["screen_height"] = Screen.height;
            parameters["screen_dpi"] = Screen.dpi;
            parameters["device_model"] = SystemInfo.DeviceModel;

            if (!(parameters.ContainsKey("downloader")))
            {
                parameters["downloader"] = ParallelBundleUpdateService.AllowWWW ? "www" : "hr";
            }

            // Only carrier data and local area network get named types. Any other reachability,
            // including not reachable, is reported as "unknown".
            switch (HttpRequest.UnityInternetReachability)
            {
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                parameters["network_type"] = "data";
                break;

            case NetworkReachability.ReachableViaLocalAreaNetwork:
                parameters["network_type"] = "wifi";
                break;

            default:
                parameters["network_type"] = "unknown";
                break;
            }

            // With no handler the event is lost. The first lost event's full parameters are
            // written into the warning to show what would have been sent.
            if (LogEvent == null)
            {
                if (!NoWarning)
                {
                    StringBuilder b = new StringBuilder();

                    b.AppendFormat("Event name : {0}\n", eventName);
                    foreach (var kvPair in parameters)
                    {
                        b.AppendFormat("{0} : {1}\n", kvPair.Key, kvPair.Value != null ? kvPair.Value.ToString() : "null");
                    }

                    Debug.LogWarning("LogEvent(string, Dictionary<string, object>) is not set\n{0}", b.ToString());
                    NoWarning = true;
                }

                return;
            }

            try
            {
                // Placed inside the try, so an exception from the connectivity check is also
                // logged rather than thrown.
                if (!HttpRequest.IsInternetConnectionAvailable)
                {
                    return;
                }

                LogEvent(string.Format(EventNameFormat, eventName), parameters);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.ToString(), e);
            }
        }

        /// <summary>
        /// Returns the seconds on the named stopwatch and creates the stopwatch on first use. Start
        /// returns the time already elapsed and then starts it, Progress only reads it, and
        /// Complete or Error read it and, unless noAutoReset is set, stop and remove it so the next
        /// Start counts from zero. Idle and Queued return 0. Example: Start at t=0 gives 0,
        /// Progress at t=3 gives 3, Complete at t=5 gives 5 and discards the stopwatch.
        /// </summary>
        private double GetDuration(ProgressState progressState, string stopwatchName, bool noAutoReset = false)
        {
            double duration = 0;

            try
            {
                System.Diagnostics.Stopwatch stopwatch = null;

                if (!stopwatches.TryGetValue(stopwatchName, out stopwatch))
                {
                    stopwatches[stopwatchName] = stopwatch = new Stopwatch();
                }

                switch (progressState)
                {
                case ProgressState.Idle:
                    break;

                case ProgressState.Start:
                    duration = stopwatch.Elapsed.TotalSeconds;
                    // Stopwatch.Start leaves a running stopwatch counting, so repeated Start
                    // reports keep measuring from the first Start.
                    if (!noAutoReset || !stopwatch.IsRunning)
                    {
                        stopwatch.Start();
                    }
                    break;

                case ProgressState.Progress:
                    duration = stopwatch.Elapsed.TotalSeconds;
                    break;

                case ProgressState.Complete:
                case ProgressState.Error:
                    duration = stopwatch.Elapsed.TotalSeconds;
                    // With noAutoReset the stopwatch keeps running after Complete or Error, so
                    // later reports continue from the same origin.
                    if (!noAutoReset)
                    {
                        stopwatch.Stop();
                        stopwatches.Remove(stopwatchName);
                    }
                    break;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.ToString(), e);
            }

            return duration;
        }




        /// <summary>
        /// Queues the report on the main thread, so it can be called from worker threads. The event
        /// is built and sent later, not before this returns.
        /// </summary>
        public void LogLaunchingStage(LaunchStage launchStage, ProgressState progressState,
            float progress, BundleErrorType errorType = BundleErrorType.None, string errorMessage = null)
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
                this.LogLaunchingStageImpl(launchStage, progressState, progress, errorType, errorMessage);
            });
        }

        private void LogLaunchingStageImpl(LaunchStage launchStage, ProgressState progressState,
            float progress, BundleErrorType errorType = BundleErrorType.None, string errorMessage = null)
        {
            string eventName = "Launch";
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("stage", launchStage.ToString());
            parameters.Add("state", progressState.ToString());
            parameters.Add("progress", progress);
            parameters.Add("error", errorMessage);
            parameters.Add("error_type", errorType.ToString());
            // All stages share the "Launch" stopwatch with noAutoReset, so duration is the time
            // since the first Start of any stage, not the length of this stage.
            parameters.Add("duration", GetDuration(progressState, "Launch", true));
            parameters.Add("is_first_launch", ParallelBundleUpdateService.IsNewlyInstalled);
            parameters.Add("is_app_updated", ParallelBundleUpdateService.IsAppVersionChanged);

            InternalLogEvent(eventName, parameters);
        }




        /// <summary>
        /// Queues the bundle report on the main thread, like LogLaunchingStage.
        /// </summary>
        public void LogBundleDownloadProgress(string bundleTag, ProgressState progressState,
            float progress, BundleErrorType errorType = BundleErrorType.None, string errorMessage = null)
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
                this.LogBundleDownloadProgressImpl(bundleTag, progressState, progress, errorType, errorMessage);
            });
        }

        private void LogBundleDownloadProgressImpl(string bundleTag, ProgressState progressState,
            float progress, BundleErrorType errorType = BundleErrorType.None, string errorMessage = null)
        {
            string eventName = "Bundle";
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("is_first_launch", ParallelBundleUpdateService.IsNewlyInstalled);
            parameters.Add("is_app_updated", ParallelBundleUpdateService.IsAppVersionChanged);
            parameters.Add("tag", bundleTag);
            parameters.Add("state", progressState.ToString());
            parameters.Add("progress", progress);
            parameters.Add("error", errorMessage);
            parameters.Add("error_type", errorType.ToString());
            // Each tag has its own stopwatch, reset on Complete or Error, so duration covers one
            // download run of that tag.
            parameters.Add("duration", GetDuration(progressState, "Bundle:" + bundleTag));
            parameters.Add("download_type", ParallelBundleUpdateService.IsBackgroundDownloading ? "in_background" : "at_launch");
            // Taken from Http.Response.LastDownloadSpeed rather than measured from this bundle's
            // files.
            parameters.Add("last_bps", Http.Response.LastDownloadSpeed);

            InternalLogEvent(eventName, parameters);

            return;
        }



        /// <summary>
        /// Reports one finished file download on the main thread. The attempt number defaults to 1
        /// and is passed through unchanged.
        /// </summary>
        public void LogBundleFileDownloadStats(FileDownloader fileDownloader, int attempt = 1)
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
                this.LogBundleFileDownloadStatsImpl(fileDownloader, attempt);
            });
        }

        private void LogBundleFileDownloadStatsImpl(FileDownloader fileDownloader, int attempt = 1)
        {
            string eventName = "BundleFile";
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("is_first_launch", ParallelBundleUpdateService.IsNewlyInstalled);
            parameters.Add("is_app_updated", ParallelBundleUpdateService.IsAppVersionChanged);
            parameters.Add("url", fileDownloader.Url);
            parameters.Add("size", fileDownloader.TotalLength);
            parameters.Add("duration", fileDownloader.TimeElapsed);
            parameters.Add("bps", fileDownloader.BytesPerSecond);
            // Set here from the downloader's runtime type, so InternalLogEvent keeps it instead of
            // using the service's AllowWWW default. Downloaders of any other type report "?".
            parameters.Add("downloader", fileDownloader is WWWFileDownloader ? "www" : (fileDownloader is HTTPRequestFileDownloader ? "hr" : "?"));
            parameters.Add("download_type", ParallelBundleUpdateService.IsBackgroundDownloading ? "in_background" : "at_launch");
            parameters.Add("attempt", attempt);

            InternalLogEvent(eventName, parameters);

            return;

        }

    }



    /// <summary>
    /// Caches one BundleDownloadRequest per distinct tag set, so repeated requests for the same
    /// tags share one progress object and its statistics hooks.
    /// </summary>
    public class BundleDownloadRequestManager : IDisposable
    {
        private ParallelBundleUpdateService ParallelBundleUpdateService;

        protected BundleUpdateServiceDebugLogger Debug;

        /// <summary>
        /// Keyed by BundleTagsToKey. The dictionary is also the lock object used by GetOrCreate,
        /// FindByBundleTags, Dispose and Reset.
        /// </summary>
        Dictionary<string, BundleDownloadRequest> BundleDownloadRequests;


        public BundleDownloadRequestManager(ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            BundleDownloadRequests = new Dictionary<string, BundleDownloadRequest>();

            this.ParallelBundleUpdateService = ParallelBundleUpdateService;

            Debug = new BundleUpdateServiceDebugLogger(this);
        }

        /// <summary>
        /// Tag order does not matter: ["b","a"] and ["a","b"] both map to "a,b" and return the same
        /// request. The request is built while the lock is held, and its constructor may call the
        /// service's manager GetOrCreate once per tag. If that manager is this one, the C# lock is
        /// reentrant on the same thread, so the nested call does not block.
        /// </summary>
        public BundleDownloadRequest GetOrCreate(ParallelBundleUpdateService ParallelBundleUpdateService,
            List<string> BundleTags)
        {
            string key = BundleTagsToKey(BundleTags);
            BundleDownloadRequest result = null;

            lock (BundleDownloadRequests)
            {
                if (!BundleDownloadRequests.TryGetValue(key, out result))
                {
                    BundleDownloadRequest req = new BundleDownloadRequest(ParallelBundleUpdateService, BundleTags);
                    BundleDownloadRequests[key] = req;

                    result = req;
                }
            }

            return result;
        }

        public bool Remove(List<string> BundleTags)
        {
            // The key is built the same way as in GetOrCreate, so any ordering of the same tags
            // removes the entry. Returns false when there is no such entry.
            return BundleDownloadRequests.Remove(BundleTagsToKey(BundleTags));
        }

        public IEnumerable<BundleDownloadRequest> FindByBundleTags(IEnumerable<string> BundleTags)
        {
            lock (BundleDownloadRequests)
            {
                // Matches with BundleFileInfo.ContainsTags, passing 1 as its last argument. The
                // matches are copied into an array while the lock is held, so the caller can
                // iterate them after the lock is released.
                return BundleDownloadRequests.Values.Where(r => BundleFileInfo.ContainsTags(r.BundleTags, BundleTags, 1)).ToArray();
            }
        }

        /// <summary>
        /// Make sure the Tags in the key is sorted.
        /// </summary>
        /// <returns>The tags to key.</returns>
        private string BundleTagsToKey(IEnumerable<string> BundleTags, IEnumerable<string> ValidTags = null)
        {
            // Works on a copy, so sorting does not reorder the caller's tags.
            List<string> tmp = new List<string>(BundleTags);

            // With ValidTags, tags outside it are dropped and duplicates removed, because
            // Intersect yields distinct elements. Without it duplicates stay, so ["a","a"] gives
            // the key "a,a", which differs from "a".
            if (ValidTags != null)
            {
                tmp = tmp.Intersect(ValidTags).ToList();
            }

            tmp.Sort();

            // Example: ["x","a","m"] becomes "a,m,x".
            return string.Join(",", tmp.ToArray());
        }

        /// <summary>
        /// Release all resources used by this service.
        /// 
        /// </summary>
        public void Dispose()
        {
            // Disposes every cached request and then sets the dictionary to null, so the manager
            // cannot be used again afterwards.
            lock (BundleDownloadRequests)
            {
                foreach (var bdr in BundleDownloadRequests.Values)
                {
                    bdr.Dispose();
                }

                BundleDownloadRequests.Clear();
                BundleDownloadRequests = null;
            }

            ParallelBundleUpdateService = null;
        }

        public void Reset()
        {
            // Keeps the cached requests but makes each one rebuild its file list and progress from
            // the service's current bundle files.
            lock (BundleDownloadRequests)
            {
                foreach (var bdr in BundleDownloadRequests.Values)
                {
                    bdr.Reset();
                }
            }
        }
    }



    /// <summary>
    /// Selects the service's bundle files that match a tag set, tracks their combined progress, and
    /// queues them for download.
    /// </summary>
    public class BundleDownloadRequest : IDisposable
    {
        private ParallelBundleUpdateService ParallelBundleUpdateService;

        protected BundleUpdateServiceDebugLogger Debug;

        /// <summary>
        /// Cached result of GetBundleFiles. It is null until the first lookup that has a service,
        /// and null again after Reset.
        /// </summary>
        List<BundleFileInfo> bundleFiles;
        BundleDownloadProgress bundleDownloadProgress;


        public BundleDownloadRequest(ParallelBundleUpdateService ParallelBundleUpdateService, List<string> BundleTags)
        {
            Debug = new BundleUpdateServiceDebugLogger(this);

            this.ParallelBundleUpdateService = ParallelBundleUpdateService;

            // Must be set before InitBundleDownloadProgress runs, because that method filters the
            // bundle files by these tags.
            this.BundleTags = BundleTags;
            InitBundleDownloadProgress();
        }

        public List<string> BundleTags
        {
            get;
            private set;
        }

        /// <summary>
        /// Looks up the files once and then returns the cached list. With no service it logs a
        /// warning and returns null without caching, so a later call tries again.
        /// </summary>
        public List<BundleFileInfo> GetBundleFiles()
        {
            if (bundleFiles == null)
            {
                if (ParallelBundleUpdateService != null)
                {
                    bundleFiles = ParallelBundleUpdateService.GetAllBundleFiles();
                    // Keeps the files for which ContainsTags(BundleTags, 1) is true.
                    bundleFiles = bundleFiles.FindAll((BundleFileInfo bundleFileInfo) => {
                        return bundleFileInfo.ContainsTags(BundleTags, 1);
                    });
                }
                else
                {
                    Debug.LogWarning("ParallelBundleUpdateService is null");
                }
            }

            return bundleFiles;
        }

        /// <summary>
        /// Calls EnqueueBundleFile for each matching file in one of the listed states, passing
        /// Order and false for both flags. Files in any other state are skipped. The download queue
        /// is saved once, after the loop.
        /// </summary>
        public void Download(int Order = 0)
        {
            List<BundleFileInfo> bundleFiles = GetBundleFiles();
            foreach (BundleFileInfo info in bundleFiles)
            {
                // Here ProgressState is the service's download state type, not the collector's
                // nested enum. Each file's progress is looked up or created together with the
                // service's BundleHistoryInfo.
                ProgressState state = ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(info, ParallelBundleUpdateService.BundleHistoryInfo).State;
                switch (state)
                {
                    case ProgressState.Idle:
                    case ProgressState.Queued:
                    case ProgressState.Downloading:
                    case ProgressState.Extracting:
                    case ProgressState.Moving:
                    case ProgressState.Error:
                        ParallelBundleUpdateService.EnqueueBundleFile(info.Name, false, false, Order);
                        break;
                }
            }

            ParallelBundleUpdateService.SaveBundleFileDownloadQueue();
        }

        /// <summary>
        /// Creates a new progress object, adds each matching file with the service history, and
        /// calls BundleFilesAddingComplete only after all files are added. Statistics hooks are
        /// attached last. If no file list was found, completion is still signalled with no files
        /// added.
        /// </summary>
        protected void InitBundleDownloadProgress()
        {
            bundleDownloadProgress = new BundleDownloadProgress(ParallelBundleUpdateService, true);

            List<BundleFileInfo> tmp = GetBundleFiles();
            if (tmp != null)
            {
                foreach (BundleFileInfo file in tmp)
                {
                    bundleDownloadProgress.Add(file, ParallelBundleUpdateService.BundleHistoryInfo);
                }
            }

            bundleDownloadProgress.BundleFilesAddingComplete();

            AttachStatisticEvents();
        }

        /// <summary>
        /// These three handlers report under the first tag. They are attached only when the request
        /// has exactly one tag.
        /// </summary>
        private void _OnSingleBundleStart(IStateAndProgress progress)
        {
            ParallelBundleUpdateService.StatisticsCollector.LogBundleDownloadProgress(BundleTags[0],
                BundleUpdateServiceStatisticsCollector.ProgressState.Start, progress.Progress);
        }

        private void _OnSingleBundleError(IStateAndProgress progress)
        {
            ParallelBundleUpdateService.StatisticsCollector.LogBundleDownloadProgress(BundleTags[0],
                BundleUpdateServiceStatisticsCollector.ProgressState.Error, progress.Progress);
        }

        private void _OnSingleBundleComplete(IStateAndProgress progress)
        {
            ParallelBundleUpdateService.StatisticsCollector.LogBundleDownloadProgress(BundleTags[0],
                BundleUpdateServiceStatisticsCollector.ProgressState.Complete, progress.Progress);
        }

        /// <summary>
        /// With one tag, each handler is removed before it is added, so repeated calls on the same
        /// progress object never subscribe it twice. With several tags nothing is attached here;
        /// instead a single-tag request is made to exist for each tag, and that request's handlers
        /// report its tag. With no tags nothing happens.
        /// </summary>
        protected void AttachStatisticEvents()
        {
            if (BundleTags.Count == 1)
            {
                var bundleDownloadProgress = GetProgress();

                bundleDownloadProgress.OnStart -= _OnSingleBundleStart;
                bundleDownloadProgress.OnStart += _OnSingleBundleStart;
                bundleDownloadProgress.OnError -= _OnSingleBundleError;
                bundleDownloadProgress.OnError += _OnSingleBundleError;
                bundleDownloadProgress.OnComplete -= _OnSingleBundleComplete;
                bundleDownloadProgress.OnComplete += _OnSingleBundleComplete;
            }
            else if (BundleTags.Count > 1)
            {
                foreach (var bundleTag in BundleTags)
                {
                    ParallelBundleUpdateService.BundleDownloadRequestManager.GetOrCreate(
                            ParallelBundleUpdateService, new List<string> { bundleTag });
                }
            }
        }

        /// <summary>
        /// Clearing the cache makes GetBundleFiles read the service again. A new progress object
        /// replaces the old one, so anyone holding an earlier GetProgress result keeps the old
        /// object.
        /// </summary>
        public void Reset()
        {
            bundleFiles = null;
            InitBundleDownloadProgress();
        }

        public BundleDownloadProgress GetProgress()
        {
            return bundleDownloadProgress;
        }

        /// <summary>
        /// BundleTags is the same list instance passed to the constructor, so Clear also empties
        /// the caller's list.
        /// </summary>
        public void Dispose()
        {
            bundleDownloadProgress = null;
            
            BundleTags.Clear();
            BundleTags = null;

            bundleFiles.Clear();
            bundleFiles = null;

            ParallelBundleUpdateService = null;
        }
    }


    #region classes
    /// <summary>
    /// Base class for download streams. Activate switches a stream on and asks the subclass for a
    /// first download through DownloadNextFile, and ProceedNextDownload is the call for each
    /// following file. Deactivate only clears the flag, so it does not stop a download already
    /// under way.
    /// </summary>
    [Serializable]
    public abstract class IBundleDownloadStream : IDisposable
    {
        private ParallelBundleUpdateService parallelBundleUpdateService;

        protected BundleUpdateServiceDebugLogger Debug;

        protected ParallelBundleUpdateService ParallelBundleUpdateService
        {
            get
            {
                return parallelBundleUpdateService;
            }
        }

        public bool IsActivated
        {
            get;
            protected set;
        }

        bool _IsDownloading;
        public bool IsDownloading
        {
            get
            {
                return _IsDownloading;
            }
            protected set
            {
                _IsDownloading = value;
            }
        }

        public IBundleDownloadStream(ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            this.parallelBundleUpdateService = ParallelBundleUpdateService;

            Debug = new BundleUpdateServiceDebugLogger(this);
        }

        protected abstract void DownloadNextFile();

        /// <summary>
        /// Asks the service for the next bundle file among this stream's AcceptedBundleTypes,
        /// passing ProgressState.Downloading. Subclasses may override this.
        /// </summary>
        protected virtual BundleFileInfo GetNextBundleFile()
        {
            BundleFileInfo info = ParallelBundleUpdateService.GetNextBundleFile(this.AcceptedBundleTypes, ProgressState.Downloading);
            return info;
        }

        public void Activate()
        {
            // The flag is set first because ProceedNextDownload does nothing while IsActivated is
            // false.
            IsActivated = true;
            ProceedNextDownload();
        }

        public void Deactivate()
        {
            IsActivated = false;
        }

        public void ProceedNextDownload()
        {
            if (!IsActivated)
            {
                // Written fully qualified because the Debug field here is the service logger. The
                // refusal is logged to both loggers.
                UnityEngine.Debug.Log("Stream not activated!!!!");

                Debug.LogWarning("cannot proceed next download because download stream is not activated");
                return;
            }

            DownloadNextFile();
        }

        /// <summary>
        /// Set through SetAcceptedBundleTypes, which stores the given list itself rather than a
        /// copy.
        /// </summary>
        public List<ParallelBundleUpdateService.BundleTypes> AcceptedBundleTypes
        {
            get;
            protected set;
        }

        public void SetAcceptedBundleTypes(List<ParallelBundleUpdateService.BundleTypes> acceptedBundleTypes)
        {
            AcceptedBundleTypes = acceptedBundleTypes;
        }

        /// <summary>
        /// State of download stream
        /// </summary>
        public ProgressState State
        {
            get;
            protected set;
        }


        /// <summary>
        /// Deactivates before dropping the service reference, so a later ProceedNextDownload
        /// returns early instead of using a null service.
        /// </summary>
        public virtual void Dispose()
        {
            Deactivate();
            parallelBundleUpdateService = null;
        }
    }
    #endregion

    /// <summary>
    /// Keeps a separate SmartThreadPool per channel, so work on one channel only runs on that
    /// channel's worker threads.
    /// </summary>
    public static class ParallelBundleUpdateServiceThreadManager
    {
        /// <summary>
        /// A channel defines a thread pool and capable of max threads
        /// </summary>
        public enum ThreadPoolChannel
        {
            Main,
            Download,
            Extract,
        }

        /// <summary>
        /// Null until Instantiate runs, and IsInstantiated checks only this field.
        /// </summary>
        static Dictionary<ThreadPoolChannel, SmartThreadPool> _smartThreadPools;

        /// <summary>
        /// Check whether the class is instantiated or not
        /// </summary>
        public static bool IsInstantiated
        {
            get
            {
                return _smartThreadPools != null;
            }
        }

        public static Dictionary<ThreadPoolChannel, SmartThreadPool> SmartThreadPools
        {
            get
            {
                return _smartThreadPools;
            }
        }

        /// <summary>
        /// Instantiate this class before stating the service.
        /// </summary>
        public static void Instantiate()
        {
            // Does nothing when the pools already exist, so a second call keeps the first pools.
            if (_smartThreadPools == null)
            {
                _smartThreadPools = new Dictionary<ThreadPoolChannel, SmartThreadPool>();

                // Each of the three pools runs 1 to 4 worker threads at the lowest thread priority
                // and releases idle threads after 10000 ms, giving at most 12 workers in total.
                // Exceptions from work items are sent to Unity's Debug.LogException.
                var spi = new STPStartInfo() {
                    IdleTimeout = 10000,    // 10 seconds
                    MaxWorkerThreads = 4,
                    MinWorkerThreads = 1,
                    ThreadPriority = System.Threading.ThreadPriority.Lowest
                };

                SmartThreadPool smartThreadPool;

                smartThreadPool = new SmartThreadPool(spi);
                smartThreadPool.ExceptionDelegate += UnityEngine.Debug.LogException;
                _smartThreadPools.Add(ThreadPoolChannel.Main, smartThreadPool);

                spi = new STPStartInfo() {
                    IdleTimeout = 10000,    // 10 seconds
                    MaxWorkerThreads = 4,
                    MinWorkerThreads = 1,
                    ThreadPriority = System.Threading.ThreadPriority.Lowest
                };

                smartThreadPool = new SmartThreadPool(spi);
                smartThreadPool.ExceptionDelegate += UnityEngine.Debug.LogException;
                _smartThreadPools.Add(ThreadPoolChannel.Download, smartThreadPool);

                spi = new STPStartInfo() {
                    IdleTimeout = 10000,    // 10 seconds
                    MaxWorkerThreads = 4,
                    MinWorkerThreads = 1,
                    ThreadPriority = System.Threading.ThreadPriority.Lowest
                };

                smartThreadPool = new SmartThreadPool(spi);
                smartThreadPool.ExceptionDelegate += UnityEngine.Debug.LogException;
                _smartThreadPools.Add(ThreadPoolChannel.Extract, smartThreadPool);
            }
        }

        /// <summary>
        /// Shutdown this class after halting the service.
        /// </summary>
        public static void Shutdown()
        {
            // Calls Cancel(true) on every pool. The pools stay in the dictionary, so
            // IsInstantiated stays true and Instantiate will not create new pools.
            foreach (var smartThreadPool in _smartThreadPools.Values)
            {
                smartThreadPool.Cancel(true);
            }
        }

        /// <summary>
        /// Get smart thread pool.
        /// </summary>
        public static SmartThreadPool GetSmartThreadPool(ThreadPoolChannel threadPoolChannel)
        {
            SmartThreadPool smartThreadPool = null;

            // Throws ParallelBundleUpdateServiceException when the channel has no pool.
            if (!_smartThreadPools.TryGetValue(threadPoolChannel, out smartThreadPool))
            {
                throw new ParallelBundleUpdateServiceException("ParallelBundleUpdateServiceThreadManager is not instantiated yet!");
            }

            return smartThreadPool;
        }

        /// <summary>
        /// Start the thread function.
        /// </summary>
        public static IWorkItemResult StartThread(ThreadPoolChannel threadPoolChannel,
            Action threadFunction, WorkItemPriority priority = WorkItemPriority.Lowest)
        {
            // Queues threadFunction on the channel's pool at the given priority, Lowest by
            // default, and returns the pool's handle for that work item.
            return GetSmartThreadPool(threadPoolChannel).QueueWorkItem(threadFunction, priority);
        }

        /// <summary>
        /// Gets the thread count.
        /// </summary>
        public static int GetThreadCount(ThreadPoolChannel threadPoolChannel)
        {
            // InUseThreads counts the pool's threads that are running work items, not the items
            // still waiting in its queue.
            return GetSmartThreadPool(threadPoolChannel).InUseThreads;
        }
    }
}
