/*
 * Drives the bundle download service by hand from a Unity scene: a SmartThreadPool built in Start
 * and a set of context-menu commands queue level and tag downloads, inspect queues, time
 * bundle-existence checks and exercise DNS and a priority queue. Most commands reach the service
 * through GameController.Instance, but the high-level, low-level, on-demand and observer paths
 * read the cached global_gc, so SetupGameController or a DoAutoTest method must run before them.
 * ThreadedCall decides whether Update and the DoAutoTest methods run work on the pool's worker
 * threads or through UIThreadDispatcher's main-thread queue. Each download command asks
 * ParallelBundleUpdateService for bundles, fetches the matching BundleDownloadProgress and
 * attaches logging handlers. The offset field is shared: every on-demand call reads it and then
 * advances it by one.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Amib.Threading;
using EvdaFen;
using EvdaFen.WebService;
using EvdaFen.Threading;

public class BundleDownloaderTester : MonoBehaviour
{
    //some const tags
    public const string     ContestBgTag                        = "contest-bg-{0}";
    public const string     ContestAssetTag                     = "contest-item-textures-{0}";
    public const string     ContestAssetThumbnailTag            = "contest-item-thumbnails-{0}";

    /// <summary>
    /// Cached controller, set by SetupGameController and the DoAutoTest methods; the high-level,
    /// low-level, on-demand and observer paths dereference it without a null check, so it must be
    /// assigned first.
    /// </summary>
    private GameController                              global_gc;
    /// <summary>
    /// Worker pool created in Start; Update, the DoAutoTest methods and DownloadTag queue work on
    /// it, so they depend on Start having run.
    /// </summary>
    private SmartThreadPool                             STP;
    /// <summary>
    /// When true, Update and the DoAutoTest methods queue work on STP instead of running it inline
    /// or on the main-thread dispatcher.
    /// </summary>
    public bool ThreadedCall                            = false;
    private volatile int                                count = 0;
    /// <summary>
    /// Bundle tag read by DownloadTag when its queued work item runs, not when the command is
    /// clicked.
    /// </summary>
    public string       Tag                             = string.Empty;
    /// <summary>
    /// First level number of the next on-demand batch; DoOnDemandProcedure advances it by one after
    /// each call, so with 5 the batches start at level-5, level-6, level-7 and so on.
    /// </summary>
    public int          offset                          = 5;
    /// <summary>
    /// Guard flag for StartObserverThread; set after the thread starts and cleared by
    /// ObserverThreadEntry as it exits.
    /// </summary>
    private bool        ObserverThreadStarted   = false;

    void Start()
    {
        STPStartInfo stpStartInfo = new STPStartInfo();
        stpStartInfo.IdleTimeout        = 10000;                                                              // idleTimeout of 10 seconds
        stpStartInfo.MaxWorkerThreads   = 4;                                                          // maximum 4 active threads 
        stpStartInfo.MinWorkerThreads   = 1;                                                          // minimum 1 active thread
        stpStartInfo.ThreadPriority             = System.Threading.ThreadPriority.Lowest;

        STP = new SmartThreadPool(stpStartInfo);
        // Exceptions thrown inside queued work items are routed to the Unity console instead of
        // being lost on the worker thread.
        STP.ExceptionDelegate += Debug.LogException;

        return;
    }

    void Update()
    {
        // GetKeyUp fires once on release, so holding Space queues a single on-demand batch rather
        // than one per frame.
        if(Input.GetKeyUp(KeyCode.Space))
        {
            Debug.Log("Space key pressed");

            if(ThreadedCall)
            {
                // On the pool the batch runs on a worker thread with Lowest priority; otherwise it
                // runs inside this frame's Update.
                STP.QueueWorkItem(() =>
                    {
                        DoOnDemandProcedure();
                    });
            }
            else
            {
                DoOnDemandProcedure();
            }

            return;
        }
    }

    [ContextMenu("Set Game Controller")]
    public void SetupGameController()
    {
        global_gc = GameController.Instance;
        StartObserverThread();
        global_gc.OmgBundleUpdateService.StartBackgroundDownload();
        return;
    }

    [ContextMenu("Do Download Test")]
    public void DownloadTest()
    {
        GameController gc = GameController.Instance;

        if(gc != null)
        {
            Debug.Log("Found the game controller");
            gc.OmgBundleUpdateService.StartBackgroundDownload();
            Debug.Log("Current bundle level:" + gc.OmgBundleUpdateService.CurrentBundleLevel());

            if(gc.OmgBundleUpdateService.IsBundleExist("level-43") == true)
            {
                Debug.Log("Found level bundle");
            }
            else
            {
                Debug.Log("Level bundle not found");
            }
        }

        return;
    }

    [ContextMenu("Do High Level Tags")]
    public void DownloadHighLevelTags()
    {
        GameController gc = global_gc;
        List<string> tags = new List<string>();

        for(int i = 43; i < 55; i++)
        {
            tags.Add("level-" + i.ToString());
        }

        ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;

        for(int i = 0; i < tags.Count; i++)
        {
            // A fresh local per iteration, so each lambda below captures and logs its own tag
            // rather than the last one in the list.
            string tag = tags[i];

            if(gc.OmgBundleUpdateService.IsBundleExist(tag) == true)
            {
                Debug.LogError("Bundle already downloaded!!!");
                continue;
            }

            service.DownloadBundle(new string[] {tag});
            // The progress object is looked up with the same single-tag array that was passed to
            // DownloadBundle so the handlers attach to this tag's download.
            BundleDownloadProgress progress = service.GetBundleDownloadProgress(new string[] { tag });

            progress.OnError += (p) =>
            {
                Debug.LogError("Download High Level Tag Error:" + tag);
            };

            progress.OnComplete += (p) =>
            {
                Debug.LogError("Download High Level Tag Complete:" + tag);
            };

            progress.OnStart += (p) =>
            {
            };
        }

        return;
    }

    [ContextMenu("Do Low Level Tags")]
    public void DownloadLowLevelTags()
    {
        GameController gc = global_gc;
        List<string> tags = new List<string>();

        for(int i = 6; i < 23; i++)
        {
            tags.Add("level-" + i.ToString());
        }

        ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;

        for(int i = 0; i < tags.Count; i++)
        {
            string tag = tags[i];

            if(gc.OmgBundleUpdateService.IsBundleExist(tag) == true)
            {
                Debug.LogError("Bundle already downloaded!!!");
                continue;
            }

            service.DownloadBundle(new string[] { tag });
            BundleDownloadProgress progress = service.GetBundleDownloadProgress(new string[] { tag });

            progress.OnError += (p) =>
            {
                Debug.LogError("Download Low Level Tag Error:" + tag);
            };

            progress.OnComplete += (p) =>
            {
                Debug.LogError("Download Low Level Tag Complete:" + tag);
            };

            progress.OnStart += (p) =>
            {
            };
        }

        return;
    }

    [ContextMenu("Start Background download")]
    public void DoStartBackgroundDownload()
    {
        GameController gc = GameController.Instance;

        gc.OmgBundleUpdateService.StartBackgroundDownload();
        Debug.Log("Bus activate!!!");
        gc.OmgBundleUpdateService.BundleUpdaterService.ActivateBackgroundDownload();

        return;
    }

    [ContextMenu("DoOnDemand")]
    public void DoOnDemandProcedure()
    {
        List<string> tags = new List<string>();

        for(int i = 0; i < 15; i++)
        {
            int next_offset = offset + i;
            tags.Add("level-" + next_offset.ToString());
        }

        // The start value is copied before offset is advanced so the handlers report the batch
        // they belong to, not whatever offset holds when they fire.
        int myStartOffset = offset;
        offset++;

        GameController gc = global_gc;

        // Background download is started before the service is used, as in the other commands that
        // request bundles.
        gc.OmgBundleUpdateService.StartBackgroundDownload();

        ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;


        service.DownloadBundle(tags.ToArray());
        BundleDownloadProgress progress = service.GetBundleDownloadProgress(tags.ToArray());

        progress.OnError += (p) =>
        {
            Debug.LogError("Download Demand Tag Error:" + myStartOffset);
        };

        progress.OnComplete += (p) =>
        {
            Debug.LogError("Download Demand Tag Complete:" + myStartOffset);
        };

        progress.OnStart += (p) =>
        {
        };

        return;
    }

    [ContextMenu("TriggerExtract")]
    public void TriggerExtract()
    {
        GameController gc = GameController.Instance;

        gc.OmgBundleUpdateService.StartBackgroundDownload();
        ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;
        service.BundleFileExtractionManager.TriggerExtractNextBundleFile();


        return;
    }

    [ContextMenu("Check bundle queues")]
    public void CheckQueues()
    {
        foreach(KeyValuePair<ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel, SmartThreadPool> item in ParallelBundleUpdateServiceThreadManager.SmartThreadPools)
        {
            string channelName = item.Key.ToString();
            SmartThreadPool stp = item.Value;
            Debug.Log(channelName + ":" + stp.WorkItemsCount);
        }

        return;
    }
    
    [ContextMenu("Do 1 level tag only")]
    public void DoOneLevel()
    {
        List<string> tags = new List<string>();

        tags.Add("level-8");

        GameController gc = GameController.Instance;

        gc.OmgBundleUpdateService.StartBackgroundDownload();
        ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;
        service.DownloadBundle(tags.ToArray());
        BundleDownloadProgress progress = service.GetBundleDownloadProgress(tags.ToArray());

        progress.OnError += (p) =>
        {
            Debug.LogError("Download Tag Error:Download One");
        };

        progress.OnComplete += (p) =>
        {
            Debug.LogError("Download Tag Complete:Download One");
            Debug.Log("Stack:" + StackTraceUtility.ExtractStackTrace());
        };

        progress.OnStart += (p) =>
        {
            Debug.LogError("Download Tag Starting:Download One");
        };

        gc.OmgBundleUpdateService.StartBackgroundDownload();

        return;
    }

    [ContextMenu("DequeueOneLevel")]
    public void DequeueOneLevel()
    {
        GameController gc = GameController.Instance;

        ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;

        List<ParallelBundleUpdateService.BundleTypes> bundleFilter = new List<ParallelBundleUpdateService.BundleTypes>();
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Common);
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Initial);
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Level);
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Outdated);
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Special);

        // Only for the log; the drain loop below asks GetNextBundleFile each time and does not use
        // this list.
        List<BundleFileInfo> queued = service.GetQueuedBundleFiles();
        Debug.Log("Queued files count:" + queued.Count);

        BundleFileInfo bfi;
        // Local counter of dequeued files; it hides the class field of the same name.
        int count = 0;

        bfi = service.GetNextBundleFile(bundleFilter, ProgressState.Downloading);

        // The loop ends only when GetNextBundleFile returns null, so it relies on
        // DequeueBundleFile removing each file from what that call returns.
        while(bfi != null)
        {
            service.DequeueBundleFile(bfi, true, ProgressState.Complete);
            count++;
            bfi = service.GetNextBundleFile(bundleFilter, ProgressState.Downloading);
        }

        Debug.Log("Done:" + count);
    }

    public void DownloadTask(BundleFileInfo bfi)
    {
    }

    public void ObserverThreadEntry()
    {
        List<ParallelBundleUpdateService.BundleTypes> bundleFilter = new List<ParallelBundleUpdateService.BundleTypes>();
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Common);
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Initial);
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Level);
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Outdated);
        bundleFilter.Add(ParallelBundleUpdateService.BundleTypes.Special);

        ParallelBundleUpdateService service = global_gc.OmgBundleUpdateService.BundleUpdaterService;

        ObserverThreadStarted = false;
        Debug.LogError("Observer thread out!!!");
    }

    [ContextMenu("Start observer thread")]
    public void StartObserverThread()
    {
        // The flag keeps a second observer thread from being started while the first is marked as
        // running.
        if(ObserverThreadStarted == true)
        {
            Debug.Log("Observer thread alread started!!");
            return;
        }

        // A dedicated named thread runs ObserverThreadEntry instead of a pool worker, so it shows
        // as "Observer" in debuggers.
        Thread newThread = new Thread(ObserverThreadEntry);
        newThread.Name = "Observer";
        newThread.Start();
        newThread.IsBackground = false;
        ObserverThreadStarted = true;

        return;
    }

    [ContextMenu("Test priority Queue")]
    public void DoPriorityQueueTest()
    {
        // Lower priority numbers compare as smaller under this comparer.
        PriorityQueue<string> q = new PriorityQueue<string>(new AscendingComparer<int>());

        // Nine items over priorities 0, 1 and 2, three per priority; C-2 goes in before B-2, so
        // the log shows whether items with equal priority come out in insertion order.
        q.Enqueue("A-0", 0);
        q.Enqueue("A-1", 1);
        q.Enqueue("A-2", 2);

        q.Enqueue("C-2", 2);
        q.Enqueue("B-0", 0);

        q.Enqueue("B-1", 1);
        q.Enqueue("B-2", 2);
        q.Enqueue("C-0", 0);

        q.Enqueue("C-1", 1);

        while(q.Count > 0)
        {
            Debug.Log("Dequeue:" + q.Dequeue());
        }


        return;
    }

    /// <summary>
    /// Delegates to T.CompareTo, giving a negative result when x is smaller; Compare(0, 2) is below
    /// zero and Compare(2, 2) is zero.
    /// </summary>
    public class AscendingComparer<T> : IComparer<T> where T : IComparable<T> 
    {
        public int Compare(T x, T y)
        {
            return x.CompareTo(y);
        }
    }

    [ContextMenu("DoAutoTest")]
    public void DoAutoTest()
    {
        global_gc = GameController.Instance;
        global_gc.OmgBundleUpdateService.StartBackgroundDownload();

        // With ThreadedCall the steps go to STP, which runs up to four at once, so their order of
        // execution is not fixed; otherwise each is handed to UIThreadDispatcher for the main
        // thread.
        if(ThreadedCall)
        {
            STP.QueueWorkItem(() =>
                {
                    Debug.Log("Starting ObserverThread");
                    StartObserverThread();
                    Debug.Log("ObserverThreadStarted");
                });

            STP.QueueWorkItem(() =>
                {
                    Debug.Log("Scheduling LowLevel");
                    DownloadLowLevelTags();
                    Debug.Log("LowLevelScheduled");
                });

            STP.QueueWorkItem(() =>
                {
                    Debug.Log("Scheduling HighLevel");
                    DownloadHighLevelTags();
                    Debug.Log("HighLevelScheduled");
                });

            STP.QueueWorkItem(() =>
                {
                    // Each on-demand step reads and advances the shared offset, so the six batches
                    // start at six successive level numbers.
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 1");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 2");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 3");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 4");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 5");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 6");
                });
        }
        else
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    StartObserverThread();
                    Debug.Log("ObserverThreadStarted");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DownloadLowLevelTags();
                    Debug.Log("LowLevelScheduled");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DownloadHighLevelTags();
                    Debug.Log("HighLevelScheduled");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 1");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 2");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 3");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 4");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 5");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 6");
                });
        }

        return;
    }

    [ContextMenu("DoAutoTest2")]
    public void DoAutoTest2()
    {
        global_gc = GameController.Instance;
        global_gc.OmgBundleUpdateService.StartBackgroundDownload();

        if(ThreadedCall)
        {
            STP.QueueWorkItem(() =>
                {
                    Debug.Log("Starting ObserverThread");
                    StartObserverThread();
                    Debug.Log("ObserverThreadStarted");
                });


            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 1");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 2");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 3");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 4");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 5");
                });

            STP.QueueWorkItem(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 6");
                });

            STP.QueueWorkItem(() =>
                {
                    DownloadLowLevelTags();
                    Debug.Log("LowLevelScheduled");
                });

            STP.QueueWorkItem(() =>
                {
                    DownloadHighLevelTags();
                    Debug.Log("HighLevelScheduled");
                });
        }
        else
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    StartObserverThread();
                    Debug.Log("ObserverThreadStarted");
                });


            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 1");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 2");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 3");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 4");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 5");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DoOnDemandProcedure();
                    Debug.Log("DoDemand 6");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DownloadLowLevelTags();
                    Debug.Log("LowLevelScheduled");
                });

            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    DownloadHighLevelTags();
                    Debug.Log("HighLevelScheduled");
                });
        }

        return;
    }

    [ContextMenu("DoAutoTest3")]
    public void DoAutoTest3()
    {
        global_gc = GameController.Instance;
        global_gc.OmgBundleUpdateService.StartBackgroundDownload();

        if(ThreadedCall)
        {
            for(int i = 0; i < 10; i++)
            {
                STP.QueueWorkItem(() =>
                    {
                        DoOnDemandProcedure();
                        Debug.Log("DoDemand 1");
                    });
            }
        }
        else
        {
            for(int i = 0; i < 10; i++)
            {
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                    {
                        DoOnDemandProcedure();
                        Debug.Log("DoDemand 1");
                    });
            }
        }

        return;
    }


    [ContextMenu("ResetLoadLocation")]
    public void ResetLoadLocation()
    {
        GameObject appDelegateObject = GameObject.Find("AppDelegate");

        if(appDelegateObject != null)
        {
            AppDelegate appDel = appDelegateObject.GetComponent<AppDelegate>();

            EvdaFen.Net.HttpRequest.CurrentLoadLocation = appDel.LoadLocation;
        }

        return;
    }

    [ContextMenu("Download tag")]
    public void DownloadTag()
    {
        GameController gc = GameController.Instance;

        gc.OmgBundleUpdateService.StartBackgroundDownload();

        // The work item captures gc locally but reads the Tag field when it runs, so changing Tag
        // in the inspector before the pool picks it up changes which bundle is requested.
        STP.QueueWorkItem(() =>
            {
                ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;
                service.DownloadBundle(new string[] { Tag });
                BundleDownloadProgress progress = service.GetBundleDownloadProgress(new string[] { Tag });

                progress.OnError += (p) =>
                {
                    Debug.LogError("Download Tag Error:Download One");
                };

                progress.OnComplete += (p) =>
                {
                    Debug.LogError("Download Tag Complete:Download One");
                    Debug.Log("Stack:" + StackTraceUtility.ExtractStackTrace());
                };

                progress.OnStart += (p) =>
                {
                    Debug.LogError("Download Tag Starting:Download One");
                };
            });

        return;
    }

    [ContextMenu("Do CheckInternet enumerator")]
    public void DoCheckInternet()
    {
        // Calls HttpRequest.TestInternetConnectionNow directly and ignores anything it returns.
        EvdaFen.Net.HttpRequest.TestInternetConnectionNow();

        return;
    }

    [ContextMenu("Do DNS lookup")]
    public void DoDNSLookup()
    {
        // Resolves three host names in turn on the calling thread, logging each result with its
        // time.
        DNSLookup("bundleupdate.example");
        DNSLookup("www.google.com");
        DNSLookup("acp.example");

        return;
    }

    public void DNSLookup(string host)
    {
        System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

        watch.Start();

        try
        {
            string ip = DNSrawapi(host);
            watch.Stop();

            Debug.Log("Lookup:" + ip + ":" + watch.ElapsedMilliseconds);

        }
        catch(Exception e)
        {
            watch.Stop();
            Debug.Log(e.Message + ":" + host + ":" + watch.ElapsedMilliseconds);

        }
    }

    public string DNSrawapi(string HostName)
    {
        List<string> IPAddrList = new List<string>();
        IPAddress[] hostAddresses = Dns.GetHostAddresses(HostName);
        foreach(IPAddress curAdd in hostAddresses)
        {
            if(curAdd == null)
            {
                continue;
            }

            IPAddrList.Add(curAdd.ToString());
        }

        if(IPAddrList.Count > 0)
        {
            return IPAddrList[0];
        }

        return "FUCKED";
    }

    [ContextMenu("Checkallleveltags pbus")]
    public void CheckLevelBundles()
    {
        GameController gc = GameController.Instance;
        ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;

        List<string> levelBundles = new List<string>();

        
        for(int idx = 1; idx < 60; idx++)
        {
            string bundleName = "level-" + idx;
            levelBundles.Add(bundleName);
        }

        System.Diagnostics.Stopwatch w = new System.Diagnostics.Stopwatch();
        w.Start();

        for(int idx = 0; idx < levelBundles.Count; idx++)
        {
            string tag = levelBundles[idx];

            // The && short-circuits, so IsBundleReady is only called for tags that IsTagExist
            // reports.
            if(gc.OmgBundleUpdateService.IsTagExist(tag) && service.IsBundleReady(new string[] {tag}))
            {
            }
        }

        w.Stop();

        Debug.Log("Check time:" + w.ElapsedTicks + ":" + w.ElapsedMilliseconds);
    }

    [ContextMenu("Checkallleveltags OMG")]
    public void CheckLevelBundles_Dict()
    {
        GameController gc = GameController.Instance;
        ParallelBundleUpdateService service = gc.OmgBundleUpdateService.BundleUpdaterService;

        List<string> levelBundles = new List<string>();

        for(int idx = 4; idx < 60; idx++)
        {
            string bundleName = "level-" + idx;
            levelBundles.Add(bundleName);
        }

        // Resetting count first makes the logged value cover only the calls made in this run.
        gc.OmgBundleUpdateService.count = 0;

        System.Diagnostics.Stopwatch w = new System.Diagnostics.Stopwatch();
        w.Start();

        for(int idx = 0; idx < levelBundles.Count; idx++)
        {
            string tag = levelBundles[idx];

            if(gc.OmgBundleUpdateService.IsBundleExist(tag) == true)
            {
            }
        }

        w.Stop();

        Debug.Log("Check time:" + w.ElapsedTicks + ":" + w.ElapsedMilliseconds + ":" + gc.OmgBundleUpdateService.count);
    }

    [ContextMenu("CheckContest")]
    public void CheckContest()
    {
        GameController gc = GameController.Instance;

        List<SellaZo.Models.DB.Contest> contests = gc.ContestService.AllFinishContestList;

        gc.OmgBundleUpdateService.count = 0;
        int contestShouldHaveBundles = 0;

        System.Diagnostics.Stopwatch w1 = new System.Diagnostics.Stopwatch();
        w1.Start();

        foreach(SellaZo.Models.DB.Contest c in contests)
        {
            bool contestHasNoItem = false;

            string item_tag = string.Format(BundleDownloaderTester.ContestAssetTag, c.ContestId);

            if(gc.OmgBundleUpdateService.IsBundleExist(item_tag) == true)
            {
            }
        }

        w1.Stop();

        Debug.Log("Old Check time:" + w1.ElapsedTicks + ":" + w1.ElapsedMilliseconds + ":" + gc.OmgBundleUpdateService.count);

        // Reset clears the first measurement so the second log shows the prototyper's time alone,
        // not the sum of both passes.
        w1.Reset();
        NewBundleUpdateServicePrototyper.Instance.Count = 0;
        w1.Start();

        foreach(SellaZo.Models.DB.Contest c in contests)
        {
            bool contestHasNoItem = false;
            string item_tag = string.Format(BundleDownloaderTester.ContestAssetTag, c.ContestId);
            NewBundleUpdateServicePrototyper.Instance.CheckTag(item_tag);
        }

        w1.Stop();

        Debug.Log("BP Check time:" + w1.ElapsedTicks + ":" + w1.ElapsedMilliseconds + ":" + NewBundleUpdateServicePrototyper.Instance.Count);

        return;
    }
}
