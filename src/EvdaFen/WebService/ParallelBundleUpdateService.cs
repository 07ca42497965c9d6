/*
 * Drives the content launch sequence (setup, update check, initial download, entering the game)
 * and feeds two parallel download streams. A launching handler set through SetLaunchingHandler is
 * wired to the setup, check-for-update and initial-download progress objects. Its callbacks are
 * queued onto the main thread, and each stage is logged for statistics. Bundle file names wait in
 * a list that is saved as JSON and reloaded after setup. Each file's progress record also sits in
 * per-tag queues that GetNextBundleFile drains for the streams. Heavy steps run as work items on
 * the thread manager, which Init instantiates first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amib.Threading;
using WorkItemPriority = Amib.Threading.WorkItemPriority;
using System.Threading;
using fastJSON;
using Ionic.Zip;

using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Threading;

namespace EvdaFen.WebService
{
    /// <summary>
    /// Holds the launch state on top of the generic bundle update base. Several public entry
    /// points, such as ActivateInitialDownload, ActivateBackgroundDownload, DownloadBundle and
    /// AsyncCheckForUpdate, only queue work on the Main thread pool channel and return at once.
    /// Callers must therefore watch the progress objects or events rather than assume the work is
    /// done when the call returns.
    /// </summary>
    public class ParallelBundleUpdateService : BundleUpdateService<ParallelBundleUpdateService>,
                                                IParallelBundleUpdateService
    {
        /// <summary>
        /// Bundle types.
        /// </summary>
        public enum BundleTypes
        {
            /// <summary>
            /// GetNextBundleFile turns each value into a tag with ToString().ToLower(), so Initial
            /// becomes "initial". That tag indexes bundleFileDownloadProgressQueue and is checked
            /// against the activated types, so a value whose lowercase name is not a key of that
            /// dictionary would throw KeyNotFoundException there.
            /// </summary>
            Initial,
            Common,
            Level,
            Special,
            Outdated
        };

        /// <summary>
        /// GetQueuePath fills the placeholder with the package name for the bundle tag and places
        /// the file under the secure document path. SaveDownloadQueueFile writes this file,
        /// LoadBundleFileDownloadQueue reads it back and ResetStatus deletes it.
        /// </summary>
        public const string BundleQueueFileNameFormat = "bundle-queue.{0}.json";

        /// <summary>
        /// setup & check for update progress
        /// </summary>
        BundleUpdateServiceSetupProgress NewSetupProgress;
        /// <summary>
        /// Together with NewSetupProgress above, these are the objects returned by GetSetupProgress
        /// and GetCheckForUpdateProgress. The lifecycle overrides below set their State to Queued,
        /// Error or Complete alongside the base calls, and RegisterLaunchingHandler subscribes to
        /// their OnStart, OnError and OnComplete events.
        /// </summary>
        BundleUpdateServiceCheckForUpdateProgress NewCheckForUpdateProgress;

        /// <summary>
        /// Sort order for the name queue, used by GetQueuedBundleFiles and SortQueuedBundleFiles.
        /// </summary>
        BundleFilenameDownloadProgressComparer BundleFilenameDownloadProgressComparer;

        /// <summary>
        /// Every helper receives this service, and the managers are created before the streams and
        /// trackers. Each stream gets its own ordered list of bundle types, which GetNextBundleFile
        /// walks in that order. Both streams look at Initial first and Common last. Special appears
        /// only in the secondary list, so special bundles are never handed to the primary stream.
        /// </summary>
        public ParallelBundleUpdateService()
        {
            StatisticsCollector = new BundleUpdateServiceStatisticsCollector(this);
            BundleDownloadRequestManager = new BundleDownloadRequestManager(this);
            BundleFileDownloadProgressManager = new BundleFileDownloadProgressManager(this);

            NewSetupProgress = new BundleUpdateServiceSetupProgress(this);
            NewCheckForUpdateProgress = new BundleUpdateServiceCheckForUpdateProgress(this);

            PrimaryDownloadStream = new BundleDownloadStream(this, new List<BundleTypes>
            {
                BundleTypes.Initial,
                BundleTypes.Level,
                BundleTypes.Outdated,
                BundleTypes.Common
            });
            SecondaryDownloadStream = new BundleDownloadStream(this, new List<BundleTypes>
            {
                BundleTypes.Initial,
                BundleTypes.Level,
                BundleTypes.Outdated,
                BundleTypes.Special,
                BundleTypes.Common
            });

            // The three trackers are filled by SearchBundleFilesForInitialDownload_Impl.
            // InitialBundleDownloadProgress gets only initial bundles,
            // UpdatedBundleDownloadProgress only outdated ones, and
            // InitialDownloadDownloadProgress gets both. That is why
            // OnCheckForUpdateProgressComplete and TryCheckForUpdateImpl treat the combined
            // tracker's Complete state as ready to enter the game. The Name values appear in the
            // log of OnInitialDownloadProgressError.
            InitialDownloadDownloadProgress = new BundleDownloadProgress(this, true);
            InitialDownloadDownloadProgress.Name = "InitialDownloadDownloadProgress";
            InitialBundleDownloadProgress = new BundleDownloadProgress(this, false);
            InitialBundleDownloadProgress.Name = "InitialBundleDownloadProgress";
            UpdatedBundleDownloadProgress = new BundleDownloadProgress(this, true);
            UpdatedBundleDownloadProgress.Name = "UpdatedBundleDownloadProgress";

            // Extraction covers the same five types as the secondary stream.
            // ExtractBundleFileInfo_Task hands each file to this manager while
            // UseExtractionManager is true.
            BundleFileExtractionManager = new BundleFileExtractionManager(this, new List<BundleTypes>
            {
                BundleTypes.Initial,
                BundleTypes.Level,
                BundleTypes.Outdated,
                BundleTypes.Special,
                BundleTypes.Common
            }, 1);
            BundleFilenameDownloadProgressComparer = new BundleFilenameDownloadProgressComparer(this);
        }

        /// <summary>
        /// Both streams are activated together by ActivateDownloadStreamsImpl and deactivated
        /// together by DeactivateDownloadStreams; Dispose sets them to null.
        /// </summary>
        public BundleDownloadStream PrimaryDownloadStream { get; private set; }
        public BundleDownloadStream SecondaryDownloadStream { get; private set; }
        
        /// <summary>
        /// Gets the bundle download request manager.
        /// </summary>
        /// <value>The bundle download request manager.</value>
        public BundleDownloadRequestManager BundleDownloadRequestManager { get; private set; }

        /// <summary>
        /// Keeps one progress record per bundle file, fetched through GetOrCreate by name or by
        /// info. The record's State and OrderId drive enqueueing, dequeueing, requeueing and the
        /// snapshot, and the record object itself is what the per-tag queues hold.
        /// </summary>
        public BundleFileDownloadProgressManager BundleFileDownloadProgressManager { get; private set; }

        /// <summary>
        /// Gets the bundle file extraction manager.
        /// </summary>
        /// <value>The bundle file extraction manager.</value>
        public BundleFileExtractionManager BundleFileExtractionManager { get; private set; }

        /// <summary>
        /// Gets the statistics collector.
        /// </summary>
        /// <value>The statistics collector.</value>
        public BundleUpdateServiceStatisticsCollector StatisticsCollector { get; private set; }

        /// <summary>
        /// launching handler
        /// </summary>
        IParallelBundleUpdateServiceLaunchingHandler LaunchingHandler;

        /// <summary>
        /// Sets the launching handler.
        /// </summary>
        /// <param name="launchingHandler">Launching handler.</param>
        public void SetLaunchingHandler(IParallelBundleUpdateServiceLaunchingHandler launchingHandler)
        {
            // The old handler is detached first because the event handlers below call methods on
            // LaunchingHandler without a null check. Subscribing again without unsubscribing would
            // run every callback twice. Passing null unhooks everything and clears the old
            // handler's back reference. A new handler gets its ParallelBundleUpdateService set to
            // this service before the subscriptions start.
            if (LaunchingHandler != null)
            {
                UnregisterLaunchingHandler();
                LaunchingHandler.ParallelBundleUpdateService = null;
            }

            LaunchingHandler = launchingHandler;

            if (LaunchingHandler != null)
            {
                LaunchingHandler.ParallelBundleUpdateService = this;
                RegisterLaunchingHandler();
            }
        }

        /// <summary>
        /// Subscribes to the three progress objects and to this class's own EnterGame and
        /// NotEnoughContentToProceedAndNoInternetConnection events. Each handler both queues the
        /// matching handler method onto the main thread and records the stage with the statistics
        /// collector, so a double registration would do both twice.
        /// </summary>
        private void RegisterLaunchingHandler()
        {
            GetSetupProgress().OnStart += OnSetupProgressStart;
            GetSetupProgress().OnError += OnSetupProgressError;
            GetSetupProgress().OnComplete += OnSetupProgressComplete;

            GetInitialDownloadProgress().OnStart += OnInitialDownloadProgressStart;
            GetInitialDownloadProgress().OnError += OnInitialDownloadProgressError;
            GetInitialDownloadProgress().OnComplete += OnInitialDownloadProgressComplete;

            GetCheckForUpdateProgress().OnStart += OnCheckForUpdateProgressStart;
            GetCheckForUpdateProgress().OnError += OnCheckForUpdateProgressError;
            GetCheckForUpdateProgress().OnComplete += OnCheckForUpdateProgressComplete;

            EnterGame += OnEnterGame;
            NotEnoughContentToProceedAndNoInternetConnection += OnNotEnoughContentToProceedAndNoInternetConnection;
        }

        private void UnregisterLaunchingHandler()
        {
            GetSetupProgress().OnStart -= OnSetupProgressStart;
            GetSetupProgress().OnError -= OnSetupProgressError;
            GetSetupProgress().OnComplete -= OnSetupProgressComplete;

            GetCheckForUpdateProgress().OnStart -= OnCheckForUpdateProgressStart;
            GetCheckForUpdateProgress().OnError -= OnCheckForUpdateProgressError;
            GetCheckForUpdateProgress().OnComplete -= OnCheckForUpdateProgressComplete;

            GetInitialDownloadProgress().OnStart -= OnInitialDownloadProgressStart;
            GetInitialDownloadProgress().OnError -= OnInitialDownloadProgressError;
            GetInitialDownloadProgress().OnComplete -= OnInitialDownloadProgressComplete;

            EnterGame -= OnEnterGame;
            NotEnoughContentToProceedAndNoInternetConnection -= OnNotEnoughContentToProceedAndNoInternetConnection;
        }

        /// <summary>
        /// Besides notifying the handler, setup start triggers an immediate internet connection
        /// test, so a test is already under way before the update check.
        /// </summary>
        private void OnSetupProgressStart(IStateAndProgress progress)
        {
            CustomLog("Setup Progress Starting");
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnSetupStart);
            HttpRequest.TestInternetConnectionNow();
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.Setup, BundleUpdateServiceStatisticsCollector.ProgressState.Start,
                progress.Progress,
                BundleErrorType.None,
                null);
        }

        /// <summary>
        /// The error's type and message go to statistics; the start and complete handlers pass
        /// BundleErrorType.None and no message.
        /// </summary>
        private void OnSetupProgressError(IStateAndProgress progress)
        {
            CustomLog("Setup Progress Error");
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnSetupFailure);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.Setup, BundleUpdateServiceStatisticsCollector.ProgressState.Error,
                progress.Progress,
                progress.ErrorType,
                progress.GetErrorMessage());
        }

        private void OnSetupProgressComplete(IStateAndProgress progress)
        {
            CustomLog("Setup Progress Complete");
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnSetupComplete);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.Setup, BundleUpdateServiceStatisticsCollector.ProgressState.Complete,
                progress.Progress,
                BundleErrorType.None,
                null);
        }

        private void OnCheckForUpdateProgressStart(IStateAndProgress progress)
        {
            CustomLog("CheckForUpdate Progress Start");
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnCheckForUpdateStart);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.CheckForUpdate, BundleUpdateServiceStatisticsCollector.ProgressState.Start,
                progress.Progress,
                BundleErrorType.None,
                null);
        }

        /// <summary>
        /// A failed update check does not stop the launch if the content already on the device is
        /// enough. The local bundle files are searched again, the combined tracker is forced to
        /// recompute, and its State is read afterwards. If that State is Complete, the check is
        /// marked complete and OnCheckForUpdateProgressComplete runs directly. Otherwise, a
        /// listener is attached so the check is tried again when the connection returns, and the
        /// failure reaches the handler and statistics. LaunchingHandler.ParallelBundleUpdateService
        /// is this service, set in SetLaunchingHandler.
        /// </summary>
        private void OnCheckForUpdateProgressError(IStateAndProgress progress)
        {
            CustomLog("CheckForUpdate Progress Error");
            Console.WriteLine("OnCheckForUpdateProgressError");
            UnityEngine.Debug.LogError("!!!!!!!!!!!!!!!!!!!!!!!Check for Update failure!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            UnityEngine.Debug.Log("Stack:" + UnityEngine.StackTraceUtility.ExtractStackTrace());
            LaunchingHandler.ParallelBundleUpdateService.SearchBundleFilesForInitialDownload();
            ProgressState intialState = LaunchingHandler.ParallelBundleUpdateService.GetInitialDownloadProgress().State;
            LaunchingHandler.ParallelBundleUpdateService.GetInitialDownloadProgress().ForceUpdateProgress();
            intialState = LaunchingHandler.ParallelBundleUpdateService.GetInitialDownloadProgress().State;
            if (intialState == ProgressState.Complete)
            {
                IsCheckForUpdateComplete = true;
                LaunchingHandler.ParallelBundleUpdateService.GetCheckForUpdateProgress().State = ProgressState.Complete;
                var updateProgress = LaunchingHandler.ParallelBundleUpdateService.GetCheckForUpdateProgress();
                // The failure is turned into a completion when initial content is complete.
                OnCheckForUpdateProgressComplete(updateProgress);
            }
            else
            {
                AttachConnectionDroppedEventForCheckForUpdate();
                UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnCheckForUpdateFailure);
                StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.CheckForUpdate, BundleUpdateServiceStatisticsCollector.ProgressState.Error,
                    progress.Progress,
                    progress.ErrorType,
                    progress.GetErrorMessage());
            }
        }

        /// <summary>
        /// Marks the check complete, drops the reconnect retry listener, and then takes one of two
        /// paths. With the new service, outdated bundles are checked, and the game is entered only
        /// if both initial and outdated bundles are downloaded. Otherwise, an incomplete combined
        /// tracker leads to ActivateInitialDownload, and the game is entered later from
        /// OnInitialDownloadProgressComplete. If the combined tracker is already Complete, the
        /// auto-resume listener is attached and the game is entered now.
        /// </summary>
        private void OnCheckForUpdateProgressComplete(IStateAndProgress progress)
        {
            CustomLog("CheckForUpdate Progress Complete");
            Console.WriteLine("OnCheckForUpdateProgressComplete");
            IsCheckForUpdateComplete = true;
            DetachConnectionDroppedEventForCheckForUpdate();
            if (UseNewBundleUpdateService)
            {
                nbus.CheckOutdatedBundles();
                UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnCheckForUpdateComplete);
                if (nbus.IsInitialBundleDownloaded && nbus.IsOutdatedBundleDownloaded)
                {
                    StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Start,
                        progress.Progress,
                        BundleErrorType.None,
                        null);
                    UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnEnterGame);

                    StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Complete,
                        progress.Progress,
                        BundleErrorType.None,
                        null);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("OnCheckForUpdateComplete");
                UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnCheckForUpdateComplete);
                StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.CheckForUpdate, BundleUpdateServiceStatisticsCollector.ProgressState.Complete,
                    progress.Progress,
                    BundleErrorType.None,
                    null);
                ProgressState intialState = LaunchingHandler.ParallelBundleUpdateService.GetInitialDownloadProgress().State;
                if (intialState != ProgressState.Complete)
                {
                    Console.WriteLine("OnCheckForUpdateProgressComplete:Initial Download incomplete:" + (intialState));
                    // The queued work item runs the local search, activates the initial and
                    // outdated tags and starts the streams.
                    LaunchingHandler.ParallelBundleUpdateService.ActivateInitialDownload();
                }
                else
                {
                    Console.WriteLine("OnCheckForUpdateProgressComplete:Initial Download complete");
                    // Auto-resume is attached because the game is entered while later downloads
                    // may still run. If the connection drops, AutoResumeDownload restarts the
                    // streams when it returns, as long as IsAutoResumeOnError is true.
                    AttachConnectionDroppedEventForDownloadStreams();
                    CustomLog("OnEnter Game 0");
                    UnityEngine.Debug.Log("OnEnterGame0");
                    StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Start,
                        progress.Progress,
                        BundleErrorType.None,
                        null);
                    UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnEnterGame);
                    StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Complete,
                        progress.Progress,
                        BundleErrorType.None,
                        null);
                }
            }
        }

        private void OnInitialDownloadProgressStart(IStateAndProgress progress)
        {
            CustomLog("InitialDownload Progress Start");
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnInitialDownloadStart);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.InitialBundle, BundleUpdateServiceStatisticsCollector.ProgressState.Start,
                progress.Progress,
                BundleErrorType.None,
                null);
        }

        /// <summary>
        /// The cast assumes the error comes from a BundleDownloadProgress, which holds for
        /// GetInitialDownloadProgress; any other IStateAndProgress would throw InvalidCastException
        /// here. Both the failing tracker and InitialBundleDownloadProgress are logged before the
        /// handler and statistics are told.
        /// </summary>
        private void OnInitialDownloadProgressError(IStateAndProgress progress)
        {
            CustomLog("InitialDownload Progress Error");
            UnityEngine.Debug.Log("ProgressType:" + progress.GetType());
            var realProgress = (BundleDownloadProgress)progress;
            UnityEngine.Debug.Log("Progress name:" + realProgress.Name);

            UnityEngine.Debug.Log("Initial Download Error:" + progress.ErrorType + ":" + progress.Progress);
            UnityEngine.Debug.Log("Stack:" + UnityEngine.StackTraceUtility.ExtractStackTrace());
            UnityEngine.Debug.LogError("Initial Download Error:" + progress.ErrorType);
            var bp = LaunchingHandler.ParallelBundleUpdateService.GetInitialBundleProgress();
            UnityEngine.Debug.Log("Launch Handler Initial Download error:" + bp.ErrorType + ":" + bp.Progress+":"+bp.Name);
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnInitialDownloadFailure);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.InitialBundle, BundleUpdateServiceStatisticsCollector.ProgressState.Error,
                progress.Progress,
                progress.ErrorType,
                progress.GetErrorMessage());
        }

        /// <summary>
        /// Finishing the initial download ends the launch. The reconnect retry listener is dropped,
        /// the handler is told, and the game is entered. Statistics record the InitialBundle
        /// completion, then the EnterGame start and completion, in that order.
        /// </summary>
        private void OnInitialDownloadProgressComplete(IStateAndProgress progress)
        {
            CustomLog("InitialDownload Progress Complete");
            DetachConnectionDroppedEventForCheckForUpdate();
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnInitialDownloadComplete);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.InitialBundle, BundleUpdateServiceStatisticsCollector.ProgressState.Complete,
                progress.Progress,
                BundleErrorType.None,
                null);
            CustomLog("OnEnter Game 1");
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Start,
                progress.Progress,
                BundleErrorType.None,
                null);
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnEnterGame);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Complete,
                progress.Progress,
                BundleErrorType.None,
                null);
        }

        /// <summary>
        /// Handles this class's own EnterGame event, which TryCheckForUpdateImpl raises when it can
        /// proceed offline. There is no progress object in that case, so 1 is logged as the
        /// progress value.
        /// </summary>
        private void OnEnterGame()
        {
            CustomLog("OnEnter Game");
            Console.WriteLine("OnEnterGame!!!!");
            DetachConnectionDroppedEventForCheckForUpdate();
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Start,
                1,
                BundleErrorType.None,
                null);
            UnityEngine.Debug.Log("OnEnterGame3");
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnEnterGame);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Complete,
                1,
                BundleErrorType.None,
                null);
        }

        /// <summary>
        /// Raised by TryCheckForUpdateImpl when offline and the local content is not enough. The
        /// reconnect listener is attached so the update check is retried once the internet is
        /// available. Statistics get 0 as progress and the passed tracker's error type.
        /// </summary>
        private void OnNotEnoughContentToProceedAndNoInternetConnection(IStateAndProgress progress)
        {
            CustomLog("Not Enough Content and No internet Error");
            AttachConnectionDroppedEventForCheckForUpdate();
            UIThreadDispatcher.Instance.EnqueueOnMainThread(LaunchingHandler.OnNotEnoughContentToProceedAndNoInternetConnection);
            StatisticsCollector.LogLaunchingStage(BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, BundleUpdateServiceStatisticsCollector.ProgressState.Error,
                0,
                progress.ErrorType,
                "not enough content to move on");
        }

        /// <summary>
        /// The thread manager is instantiated before base.Init, so the StartThread calls this
        /// service makes have a manager to queue on.
        /// </summary>
        public override void Init(IUpdateServiceWebService webService, CheckForUpdateSettings settings, string bundleName = null)
        {
            ParallelBundleUpdateServiceThreadManager.Instantiate();

            base.Init(webService, settings, bundleName);
        }

        /// <summary>
        /// The base shuts down first and the thread manager last.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            UnityEngine.Debug.Log("PBUS should shut down!!!");
            ParallelBundleUpdateServiceThreadManager.Shutdown();
        }

        /// <summary>
        /// Each lifecycle override mirrors the base state into NewSetupProgress or
        /// NewCheckForUpdateProgress, which the launching handler watches. On start, the mirror
        /// goes to Queued before the base runs; on setup failure, the base SetupProgress is also
        /// marked Error.
        /// </summary>
        public override void OnSetupStart()
        {
            NewSetupProgress.State = ProgressState.Queued;
            base.OnSetupStart();
        }

        public override void OnSetupFailure()
        {
            SetupProgress.State = BundleUpdateProgressState.Error;
            NewSetupProgress.State = ProgressState.Error;
            base.OnSetupFailure();
        }

        /// <summary>
        /// When the new service is not used, the saved download queue is reloaded after the base
        /// setup and before NewSetupProgress is marked Complete, so the queue is restored before
        /// that progress reports completion.
        /// </summary>
        public override void OnSetupComplete()
        {
            base.OnSetupComplete();
            if (!UseNewBundleUpdateService) LoadBundleFileDownloadQueue();
            NewSetupProgress.State = ProgressState.Complete;
        }

        public override void OnCheckForUpdateStart()
        {
            NewCheckForUpdateProgress.State = ProgressState.Queued;
            base.OnCheckForUpdateStart();
        }

        public override void OnCheckForUpdateFailure()
        {
            NewCheckForUpdateProgress.State = ProgressState.Error;
            base.OnCheckForUpdateFailure();
        }

        public override void OnCheckForUpdateComplete()
        {
            base.OnCheckForUpdateComplete();
            NewCheckForUpdateProgress.State = ProgressState.Complete;
        }

        /// <summary>
        /// Defaults to true. AutoResumeDownload checks it whenever the internet becomes available,
        /// and it changes only through the two methods below.
        /// </summary>
        public bool IsAutoResumeOnError { 
            get{ return _isAutoResumeOnError; }
            private set{ _isAutoResumeOnError = value;} }
        bool _isAutoResumeOnError = true;

        public void EnableAutoResumeOnError()
        {
            // The resume runs only on a switch from false to true. After DisableAutoResumeOnError,
            // the first EnableAutoResumeOnError calls ResumeDownload once; a second call, or a
            // call while already enabled, does nothing more. The result of ResumeDownload is
            // ignored, so if the device is still offline nothing starts until AutoResumeDownload
            // runs on a later reconnection.
            bool toResume = !IsAutoResumeOnError;
            IsAutoResumeOnError = true;
            if(toResume)
                ResumeDownload();
        }

        public void DisableAutoResumeOnError()
        {
            IsAutoResumeOnError = false;
        }

        /// <summary>
        /// Each flag records whether its handler is subscribed to
        /// HttpRequest.OnInternetConnectionAvailable, which makes the attach and detach methods
        /// below idempotent. Attaching twice subscribes once, and detaching when not attached
        /// leaves the event untouched.
        /// </summary>
        private bool IsConnectionDroppedEventAttachedForDownloadStreams;
        private bool IsConnectionDroppedEventAttachedForCheckForUpdate;

        private void AttachConnectionDroppedEventForDownloadStreams()
        {
            if (IsConnectionDroppedEventAttachedForDownloadStreams)
                return;

            // When the connection returns, AutoResumeDownload resumes the streams if
            // IsAutoResumeOnError is true.
            HttpRequest.OnInternetConnectionAvailable += AutoResumeDownload;

            IsConnectionDroppedEventAttachedForDownloadStreams = true;
        }

        private void DetachConnectionDroppedEventForDownloadStreams()
        {
            if (!IsConnectionDroppedEventAttachedForDownloadStreams)
                return;

            HttpRequest.OnInternetConnectionAvailable -= AutoResumeDownload;
            
            IsConnectionDroppedEventAttachedForDownloadStreams = false;
        }

        private void AttachConnectionDroppedEventForCheckForUpdate()
        {
            if (IsConnectionDroppedEventAttachedForCheckForUpdate)
                return;

            // When the connection returns, TryCheckForUpdateWhenInternetIsUpAgain detaches this
            // handler and retries the update check.
            HttpRequest.OnInternetConnectionAvailable += TryCheckForUpdateWhenInternetIsUpAgain;

            IsConnectionDroppedEventAttachedForCheckForUpdate = true;
        }

        private void DetachConnectionDroppedEventForCheckForUpdate()
        {
            if (!IsConnectionDroppedEventAttachedForCheckForUpdate)
                return;

            HttpRequest.OnInternetConnectionAvailable -= TryCheckForUpdateWhenInternetIsUpAgain;

            IsConnectionDroppedEventAttachedForCheckForUpdate = false;
        }

        /// <summary>
        /// Only ActivateBackgroundDownloadImpl sets this, and only to true.
        /// </summary>
        public bool IsBackgroundDownloading { get; private set; }

        public IEnumerable<string> ActivatedBundleTypes
        {
            get
            {
                // The lock guards the copy, so callers get a snapshot array that does not change
                // while ActivateBundleTypes adds more types.
                lock (activatedBundleTypes)
                    return activatedBundleTypes.ToArray();
            }
        }

        public bool IsBundleTypeActivated(string bundleType)
        {
            // Tags are compared as exact strings. GetNextBundleFile passes lowercase enum names,
            // so callers should use lowercase tags such as "initial".
            return activatedBundleTypes.Contains(bundleType);
        }

        protected void ActivateBundleTypes(params string[] bundleTypes)
        {
            // This class only adds types, and a duplicate is skipped. For example,
            // ActivateInitialBundles followed by ActivateAllBundles leaves initial, outdated,
            // level, common and special activated, with initial listed once.
            foreach (var bundleType in bundleTypes)
            {
                if (activatedBundleTypes.Contains(bundleType))
                    continue;

                activatedBundleTypes.Add(bundleType);
            }
        }

        public List<BundleFileInfo> GetAllBundleFilesByType(string type)
        {
            // Filters every known bundle file by ContainsType, so a file tagged with several types
            // is returned for each of them.
            var bfis = GetAllBundleFiles();

            return bfis.Where(x => x.ContainsType(type)).ToList();
        }

        /// <summary>
        /// search bundle files
        /// </summary>
        void SearchBundleFilesForInitialDownload()
        {
            // Any exception from the search is logged and swallowed. Callers such as
            // OnCheckForUpdateProgressError and TryCheckForUpdateImpl therefore go on to read the
            // tracker states even when the search stopped part way.
            try
            {
                SearchBundleFilesForInitialDownload_Impl();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the launch queue from scratch. Queued names already marked outdated are
        /// remembered, then the update info, name queue, trackers and download requests are reset.
        /// Initial bundles are enqueued when they are new, changed or unfinished. Every installed
        /// file whose current md5 differs is tagged outdated and enqueued, and the remembered
        /// outdated names are checked the same way. Finally, the three trackers are closed and
        /// start tracking, and the queue is saved once.
        /// </summary>
        void SearchBundleFilesForInitialDownload_Impl()
        {
            var bui = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
            List<String> newUpdated = new List<string>();
            // This scan is taken before the resets below, while the name queue still holds the
            // previous names; ResetBundleFileQueue then replaces that list with an empty one.
            for (var iq = 0; iq < this.bundleFileNameQueue.Count; iq++)
            {
                var bfi = bui.GetBundleInfo(bundleFileNameQueue[iq]);
                if (bfi != null && bfi.Types.Contains("outdated"))
                {
                    newUpdated.Add(bundleFileNameQueue[iq]);
                }
            }
            BundleUpdateInfo.GetOrCreate(this, DefaultTag).Reset();
            
            ResetBundleFileQueue();
            BundleDownloadRequestManager.Reset();

            // Every initial bundle is added to both trackers even when it needs no download, so
            // the trackers cover the full initial set and not only the queued files.
            foreach (var bundleFileInfo in GetAllBundleFilesByType("initial"))
            {
                InitialDownloadDownloadProgress.Add(bundleFileInfo, BundleHistoryInfo);
                InitialBundleDownloadProgress.Add(bundleFileInfo, BundleHistoryInfo);

                var historyMd5 = BundleHistoryInfo.GetMd5(bundleFileInfo.Name);
                // A download is needed when there is no recorded md5, the recorded md5 differs, or
                // the file's progress record is not Complete. For example, a file recorded as "x",
                // still "x" and with a Complete record is skipped. The same file with a Queued
                // record left from an interrupted run is enqueued again.
                if (string.IsNullOrEmpty(historyMd5) || !bundleFileInfo.Md5.Equals(historyMd5)
                    || BundleFileDownloadProgressManager.GetOrCreate(bundleFileInfo).State != ProgressState.Complete)
                {
                    EnqueueBundleFile(bundleFileInfo, false, false, 0);
                }
            }
            
            {
                BundleFileInfo bfi = null;
                if (BundleHistoryInfo != null)
                {
                    var currentUpdateInfo = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
                    foreach (var fileName in BundleHistoryInfo.FileNames)
                    {
                        bfi = currentUpdateInfo.GetBundleInfo(fileName);

                        if (bfi != null)
                        {
                            // A file whose current md5 differs from the installed one is outdated,
                            // so it gets the outdated tag and joins the combined and updated
                            // trackers. If it also has the initial tag, it is enqueued with
                            // ForceDownload, so it is requeued even when its record says Complete.
                            // Other outdated files are skipped when already Complete.
                            if (!bfi.Md5.Equals(BundleHistoryInfo.GetMd5(fileName)))
                            {
                                if (bfi.Types != null) bfi.Types.Add("outdated");
                                else bfi.Types = new List<string>() { "outdated" };
                                InitialDownloadDownloadProgress.Add(bfi, BundleHistoryInfo);
                                UpdatedBundleDownloadProgress.Add(bfi, BundleHistoryInfo);
                                if (bfi.ContainsType("initial"))
                                {
                                    EnqueueBundleFile(bfi, false, true, 0);
                                }
                                else
                                {
                                    EnqueueBundleFile(bfi, false, false, 0);
                                }
                            }
                        }
                    }
                    // Names that were queued as outdated before the reset are checked again
                    // against the installed md5. A name in both lists goes through both loops, and
                    // the Contains check in EnqueueBundleFile keeps it from entering the name
                    // queue twice.
                    foreach (var fileName in newUpdated)
                    {
                        bfi = currentUpdateInfo.GetBundleInfo(fileName);

                        if (bfi != null)
                        {
                            if (!bfi.Md5.Equals(BundleHistoryInfo.GetMd5(fileName)))
                            {
                                if (bfi.Types != null) bfi.Types.Add("outdated");
                                else bfi.Types = new List<string>() { "outdated" };
                                InitialDownloadDownloadProgress.Add(bfi, BundleHistoryInfo);
                                UpdatedBundleDownloadProgress.Add(bfi, BundleHistoryInfo);
                                EnqueueBundleFile(bfi, false, false, 0);
                            }
                        }
                        else 
                        {
                            UnityEngine.Debug.Log("2.Unable to find outdated bundle file:"+fileName);
                        }
                    }
                }

                // Each tracker is told that no more files will be added before it starts tracking
                // state changes, and these calls come after every Add above.
                InitialDownloadDownloadProgress.BundleFilesAddingComplete();
                InitialDownloadDownloadProgress.StartTrackStateChange();
                InitialBundleDownloadProgress.BundleFilesAddingComplete();
                InitialBundleDownloadProgress.StartTrackStateChange();
                UpdatedBundleDownloadProgress.BundleFilesAddingComplete();
                UpdatedBundleDownloadProgress.StartTrackStateChange();
            }
            
            // The enqueues above all pass AutoSave false, so the queue file is written once here.
            SaveBundleFileDownloadQueue();
        }

        void SearchBundleFilesForBackgroundDownload()
        {
            // Background download considers only common bundles, with the same download test as
            // initial bundles.
            foreach (var bundleFileInfo in GetAllBundleFilesByType("common"))
            {
                var historyMd5 = BundleHistoryInfo.GetMd5(bundleFileInfo.Name);
                if (string.IsNullOrEmpty(historyMd5) || !bundleFileInfo.Md5.Equals(historyMd5)
                    || BundleFileDownloadProgressManager.GetOrCreate(bundleFileInfo).State != ProgressState.Complete)
                {
                    EnqueueBundleFile(bundleFileInfo, false, false, 0);
                }
            }

            SaveBundleFileDownloadQueue();
        }

        /// <summary>
        /// Activates the initial download.
        /// </summary>
        public void ActivateInitialDownload()
        {
            // Returns once the work is queued; results show up on the initial-download trackers.
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, ActivateInitialDownloadImpl);
        }

        private void ActivateInitialDownloadImpl()
        {
            // The search fills the queues before the initial and outdated tags are activated and
            // the streams start, so GetNextBundleFile finds the files once those tags open.
            SearchBundleFilesForInitialDownload();

            ActivateInitialBundles();
            ActivateDownloadStreams();
        }

        /// <summary>
        /// Marked obsolete as an error, so any call to this overload fails to compile.
        /// </summary>
        [Obsolete("ActivateBackgroundDownload(bool SpeedLimited) is deprecated, SpeedLimited is no use anymore! Please use ActivateBackgroundDownload() instead", true)]
        public void ActivateBackgroundDownload(bool SpeedLimited)
        {
            ActivateBackgroundDownload();
        }

        public void ActivateBackgroundDownload()
        {
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, ActivateBackgroundDownloadImpl);
        }

        private void ActivateBackgroundDownloadImpl()
        {
            // The flag is set before the search. ActivateAllBundles adds initial, level, common
            // and special, and outdated stays as earlier calls left it.
            IsBackgroundDownloading = true;

            SearchBundleFilesForBackgroundDownload();

            ActivateAllBundles();
            ActivateDownloadStreams();
        }

        /// <summary>
        /// The initial step also activates the outdated tag, so changed bundles found by the search
        /// are downloaded during launch along with the initial ones.
        /// </summary>
        public void ActivateInitialBundles()
        {
            ActivateBundleTypes(new string[] { "initial", "outdated" });
        }

        public void ActivateLevelBundles()
        {
            ActivateBundleTypes(new string[] { "level" });
        }

        public void ActivateCommonBundles()
        {
            ActivateBundleTypes(new string[] { "common" });
        }

        public void ActivateSpecialBundles()
        {
            ActivateBundleTypes(new string[] { "special" });
        }

        public void ActivateAllBundles()
        {
            ActivateBundleTypes(new string[] { "initial", "level", "common", "special" });
        }

        [Obsolete("SetSpeedLimited is deprecated, no use anymore!", true)]
        private void SetSpeedLimited(bool SpeedLimited)
        {
        }

        public BundleUpdateServiceSetupProgress GetSetupProgress()
        {
            return NewSetupProgress;
        }

        public BundleUpdateServiceCheckForUpdateProgress GetCheckForUpdateProgress()
        {
            return NewCheckForUpdateProgress;
        }


        public BundleDownloadProgress GetInitialBundleProgress()
        {
            return InitialBundleDownloadProgress;
        }

        public BundleDownloadProgress GetUpdatedBundleProgress()
        {
            return UpdatedBundleDownloadProgress;
        }

        /// <summary>
        /// Returns the combined tracker of initial and outdated files, whose start, error and
        /// complete events drive the initial-download handlers.
        /// </summary>
        public BundleDownloadProgress GetInitialDownloadProgress()
        {
            return InitialDownloadDownloadProgress;
        }
        
        public BundleDownloadProgress GetBundleDownloadProgress(params string[] BundleTags)
        {
            // A null argument returns null. Otherwise, the request manager supplies the request
            // for this tag list, and that request's progress is returned.
            if (BundleTags == null)
                return null;

            var request = this.BundleDownloadRequestManager.GetOrCreate(this, new List<string>(BundleTags));

            return request.GetProgress();
        }

        /// <summary>
        /// Builds a new tracker on each call from the files whose record is neither Complete nor
        /// Idle, so it covers Queued, Downloading, Extracting, Moving and Error files. It is
        /// separate from the other trackers and reflects only the files active at the moment of the
        /// call.
        /// </summary>
        public BundleDownloadProgress GetBundleDownloadProgressSnapshot()
        {
            // create new progress and add everything
            var progress = new BundleDownloadProgress(this, true);

            foreach (var bfi in this.GetAllBundleFiles())
            {
                if (this.BundleFileDownloadProgressManager.GetOrCreate(bfi).State == ProgressState.Complete)
                    continue;

                if (this.BundleFileDownloadProgressManager.GetOrCreate(bfi).State == ProgressState.Idle)
                    continue;

                progress.Add(bfi, this.BundleHistoryInfo);
            }

            progress.BundleFilesAddingComplete();
            progress.StartTrackStateChange();

            return progress;
        }

        /// <summary>
        /// Raised by TryCheckForUpdateImpl when it can enter the game offline;
        /// RegisterLaunchingHandler hooks OnEnterGame to it.
        /// </summary>
        public event Action EnterGame;

        /// <summary>
        /// Raised with the initial-bundle tracker by TryCheckForUpdateImpl when offline and the
        /// content is not enough; the tracker's error type goes to statistics.
        /// </summary>
        public event Action<IStateAndProgress> NotEnoughContentToProceedAndNoInternetConnection;
        
        /// <summary>
        /// Enqueues the bundle file.
        /// </summary>
        /// <param name="BundleFileInfo">Bundle file info.</param>
        public void EnqueueBundleFile(BundleFileInfo BundleFileInfo, bool AutoSave = true, bool ForceDownload = false, int Order = 0)
        {
            // Forwards to the name overload.
            EnqueueBundleFile(BundleFileInfo.Name, AutoSave, ForceDownload, 0);
        }

        /// <summary>
        /// Enqueues the bundle file.
        /// </summary>
        /// <param name="FileName">File name.</param>
        public void EnqueueBundleFile(string FileName, bool AutoSave = true, bool ForceDownload = false, int Order = 0)
        {
            // After Dispose the queue is null and enqueueing does nothing. A record already
            // Complete is left alone unless ForceDownload is set.
            if (bundleFileNameQueue == null)
                return;

            // update the state
            var progress = BundleFileDownloadProgressManager.GetOrCreate(FileName);
            if (!ForceDownload && progress.State == ProgressState.Complete)
                return;

            // An order id is given only once per record. An explicit Order is kept and raises the
            // counter if it is larger; otherwise the counter is incremented first. For example,
            // with EnqueueOrderId at 5, Order 3 gives id 3 and leaves the counter at 5. Order 9
            // gives 9 and moves the counter to 9, and a later default enqueue gets 10.
            if (progress.OrderId == 0)
            {
                if (Order != 0)
                {
                    progress.OrderId = Order;
                    EnqueueOrderId = Math.Max(EnqueueOrderId, Order);
                }
                else
                {
                    progress.OrderId = ++EnqueueOrderId;
                }
            }
            // The record is reset and set to Queued even when the name is already queued. Only a
            // name not yet queued is added, pushed into the per-tag queues and saved when AutoSave
            // is set.
            progress.ResetProgress();
            progress.State = ProgressState.Queued;

            // enqueue
            lock (bundleFileNameQueue)
            {
                if (!bundleFileNameQueue.Contains(FileName))
                {
                    bundleFileNameQueue.Add(FileName);
                    EnqueueBundleFileDownloadProgress(FileName);
                    if (AutoSave)
                        SaveBundleFileDownloadQueue();
                }
            }
        }

        /// <summary>
        /// Highest order id handed out so far; EnqueueBundleFile and
        /// EnqueueBundleFileDownloadProgress assign ids from it.
        /// </summary>
        public int EnqueueOrderId { get; protected set; }

        /// <summary>
        /// Enqueues the bundle file download progress.
        /// </summary>
        /// <param name="FileName">File name.</param>
        public void EnqueueBundleFileDownloadProgress(String FileName)
        {
            // Pushes the file's progress record into every per-tag queue whose tag the file has.
            // For example, a file tagged initial and outdated goes into both queues, and a file
            // with only unknown tags goes into none. An unknown file name only logs a warning.
            var bui = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
            var fileInfo = bui.GetBundleInfo(FileName);

            if (fileInfo != null)
            {
                // The tag list is copied before locking. The dictionary's five keys are set at
                // construction, and this class only changes the queues they hold.
                var tags = bundleFileDownloadProgressQueue.Keys.ToArray();
                lock (bundleFileDownloadProgressQueue)
                {
                    var progress = BundleFileDownloadProgressManager.GetOrCreate(FileName);
                    if (progress.OrderId == 0)
                    {
                        progress.OrderId = ++EnqueueOrderId;
                    }
                    // queue the bundle file
                    foreach (var tag in tags)
                    {
                        // The Contains check keeps one record from being queued twice under the
                        // same tag; it scans the whole queue each time.
                        if (fileInfo.ContainsType(tag) && !bundleFileDownloadProgressQueue[tag].Contains(progress))
                        {
                            bundleFileDownloadProgressQueue[tag].Enqueue(progress);
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("bundle file info not found : {0}", FileName);
            }
        }
        
        /// <summary>
        /// Dequeues the bundle file.
        /// </summary>
        /// <returns><c>true</c>, if bundle file was dequeued, <c>false</c> otherwise.</returns>
        /// <param name="BundleFileInfo">Bundle file info.</param>
        public bool DequeueBundleFile(BundleFileInfo BundleFileInfo, bool AutoSave = true, ProgressState State = ProgressState.Complete)
        {
            return DequeueBundleFile(BundleFileInfo.Name, AutoSave, State);
        }

        /// <summary>
        /// Dequeues the bundle file.
        /// </summary>
        /// <returns><c>true</c>, if bundle file was dequeued, <c>false</c> otherwise.</returns>
        /// <param name="FileName">File name.</param>
        public bool DequeueBundleFile(string FileName, bool AutoSave = true, ProgressState State = ProgressState.Complete)
        {
            // The state is written, Complete unless another is given, even when the name is not in
            // the queue. The return value tells whether the name was removed, and AutoSave
            // rewrites the queue file while the lock is held.
            if (bundleFileNameQueue == null)
                return false;

            lock (bundleFileNameQueue)
            {
                // update the state
                BundleFileDownloadProgressManager.GetOrCreate(FileName).State = State;

                // dequeue
                var result = bundleFileNameQueue.Remove(FileName);

                if (AutoSave)
                    SaveBundleFileDownloadQueue();

                CustomLog("Files Remaining for download:"+bundleFileNameQueue.Count);
                return result;
            }
        }

        /// <summary>
        /// Gets the next bundle file.
        /// </summary>
        /// <returns>The next bundle file.</returns>
        /// <param name="AcceptedBundleTypes">Accepted bundle types.</param>
        /// <param name="NewState">New state.</param>
        public BundleFileInfo GetNextBundleFile(List<BundleTypes> AcceptedBundleTypes, ProgressState? NewState = null)
        {
            // Walks the accepted types in the stream's order and skips tags that are not
            // activated. Within a tag queue, records are dequeued until a Queued one with known
            // file info turns up. Records in any other state, or without info, are dropped from
            // that tag queue. The chosen record gets NewState, which must be given, since
            // NewState.Value throws InvalidOperationException on null. For example, with Initial
            // empty and Outdated holding A (Complete) then B (Queued), A is dropped and B
            // returned. Null means nothing is available.
            var bundleFiles = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
            lock (bundleFileDownloadProgressQueue)
            {
                foreach (var bundleType in AcceptedBundleTypes)
                {
                    var tag = bundleType.ToString().ToLower();
                    if (!IsBundleTypeActivated(tag))
                        continue;
                    var queue = bundleFileDownloadProgressQueue[tag];

                    // The loop's step sets item back to null, so the loop ends only when the queue
                    // is empty or a file is returned.
                    for (BundleFileDownloadProgress item = null; item == null && queue.Count > 0; item = null)
                    {
                        item = queue.Dequeue();
                        if (item == null)
                            continue;

                        if (item.State == ProgressState.Queued)
                        {
                            var bfi = bundleFiles.GetBundleInfo(item.FileName);
                            if (bfi!=null)
                            {
                                item.State = NewState.Value;
                                CustomLog("GetNextBundle returning:" + bfi.Name);
                                
                                return bfi;
                            }
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Downloads the bundle file info_ task.
        /// </summary>
        /// <returns><c>true</c>, if bundle file info_ task was downloaded, <c>false</c> otherwise.</returns>
        /// <param name="bfi">Bfi.</param>
        public bool DownloadBundleFileInfo_Task(BundleFileInfo bfi)
        {
            // Downloads one file to its temp path and checks it. A null downloader returns false,
            // and a missing temp file throws. If the size differs from the expected one, say 1000
            // bytes expected and 998 on disk, the file is deleted and the exception names both
            // sizes. A read-only flag is cleared first so the delete can succeed.
            FileDownloader downloader = null;
            downloader = DownloadEachBundle(bfi, BundleUpdateInfo.GetOrCreate(this, DefaultTag), false);
            if (downloader == null)
                return false;

            string tempPath = GetTempPath(bfi.Name);

            // check if the file exists
            if (!File.Exists(tempPath))
                throw new ParallelBundleUpdateServiceException(String.Format("Bundle file is missing: {0} @ {1}", bfi.Name, tempPath));

            // check if the file size is valid
            var fi = new FileInfo(tempPath);
            if (bfi.Size != fi.Length)
            {
                if ((File.GetAttributes(tempPath) & FileAttributes.ReadOnly) > 0)
                    File.SetAttributes(tempPath, FileAttributes.Normal);
                File.Delete(tempPath);

                throw new ParallelBundleUpdateServiceException(String.Format("Bundle file size not as expected: {0} [{1} != {2}]", bfi.Name, bfi.Size, fi.Length));
            }

            return true;
        }

        /// <summary>
        /// When false, ExtractBundleFileInfo_Task skips extraction and still returns true.
        /// </summary>
        public bool UseExtractionManager = true;
        /// <summary>
        /// Extracts the bundle file info_ task.
        /// </summary>
        /// <returns><c>true</c>, if bundle file info_ task was extracted, <c>false</c> otherwise.</returns>
        /// <param name="bfi">Bfi.</param>
        public bool ExtractBundleFileInfo_Task(BundleFileInfo bfi)
        {
            if (UseExtractionManager)
            {
                this.BundleFileExtractionManager.ExtractBundleFile(bfi);
            }

            return true;
        }

        public List<BundleFileInfo> GetQueuedBundleFiles()
        {
            // Sorts the name queue in place with the comparer while holding its lock. It then
            // returns the info of each name in that order, leaving out names with no info. The
            // returned list is new, so callers may change the queue while walking it.
            var bundleFiles = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
            var queuedBundleFiles = new List<BundleFileInfo>();

            if (bundleFileNameQueue != null)
            {
                lock (bundleFileNameQueue)
                {
                    bundleFileNameQueue.Sort(this.BundleFilenameDownloadProgressComparer);

                    foreach (var fileName in bundleFileNameQueue)
                    {
                        var fileInfo = bundleFiles.GetBundleInfo(fileName);

                        if (fileInfo != null)
                            queuedBundleFiles.Add(fileInfo);
                    }
                }
            }

            return queuedBundleFiles;
        }
        
        /// <summary>
        /// Gets the queue path.
        /// </summary>
        /// <returns>The queue path.</returns>
        /// <param name="tag">Tag.</param>
        private string GetQueuePath(string tag)
        {
            // A null or empty tag falls back to DefaultTag, so each package gets its own queue
            // file.
            if (string.IsNullOrEmpty(tag))
                tag = DefaultTag;

            return StoragePath.Instance.GetSecureDocumentPath(String.Format(BundleQueueFileNameFormat, GetPackageName(tag)));
        }

        /// <summary>
        /// Resets the bundle file queue.
        /// </summary>
        public void ResetBundleFileQueue()
        {
            // Replaces the list with a new empty one and resets the three trackers. The per-tag
            // progress queues are left as they are, and GetNextBundleFile drops records that are
            // no longer Queued.
            bundleFileNameQueue = new List<string>();

            InitialBundleDownloadProgress.Reset();
            UpdatedBundleDownloadProgress.Reset();
            InitialDownloadDownloadProgress.Reset();
        }

        /// <summary>
        /// Saves the bundle file download queue.
        /// </summary>
        public void SaveBundleFileDownloadQueue()
        {
            SaveBundleFileDownloadQueue_New();
        }


        public void SaveBundleFileDownloadQueue_New()
        {
            // The lock keeps the list from changing while SaveDownloadQueueFile walks it.
            lock (bundleFileNameQueue)
            {
                SaveDownloadQueueFile();
            }
        }

        public void SaveDownloadQueueFile()
        {
            // Writes the queued names as a JSON array, with outdated files prefixed by "*" so the
            // load can restore that tag. For example, a queue of a and b, where b is outdated, is
            // written as ["a","*b"]. Names with no bundle info are skipped. Any error is logged
            // and not thrown, so a failed save leaves the in-memory queue unchanged.
            Exception ex = null;
            try
            {
                string path = GetQueuePath(BundleName);
                var fileNameList = new List<string>();
                
                var bundleFiles = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
                if (bundleFiles != null)
                {
                    foreach (var fileName in bundleFileNameQueue)
                    {
                        if (bundleFiles == null)
                        {
                            UnityEngine.Debug.Log("bundle update info is null!!!");
                            continue;
                        }
                        else if (bundleFiles.GetBundleInfo(fileName)==null)
                        {
                            UnityEngine.Debug.Log("Unabvle to get bundle info for::" + fileName);
                            continue;
                        }

                        if (bundleFiles.GetBundleInfo(fileName).ContainsType ("outdated"))
                            fileNameList.Add("*" + fileName);
                        else
                            fileNameList.Add(fileName);
                    }
                }

                string queuejson = fastJSON.JSON.ToNiceJSON(fileNameList.ToArray());
                using (StreamWriter writer = File.CreateText(path))
                    writer.Write(queuejson);

                ex = null;
            }
            catch (Exception e)
            {
                ex = e;
                Debug.LogWarning(e.ToString(), e);
                UnityEngine.Debug.LogError("Exception while handling the bundle queue file!!!");
                UnityEngine.Debug.LogException(e);
            }
        }
        /// <summary>
        /// Serializes saves with a busy flag instead of a lock. It sleeps 1 ms at a time while
        /// another save runs, then tries up to ten times with a 1 ms sleep after each failure. The
        /// name list is copied under the queue lock, and the file is written outside it. If all ten
        /// tries fail, the last error is logged.
        /// </summary>
        public void SaveBundleFileDownloadQueue_Old()
        {
            while (IsSaveBundleFileDownloadQueue)
            {
                Thread.Sleep(1);
            }
            IsSaveBundleFileDownloadQueue = true;
            Exception ex = null;
            int retryTimes = 0;
            while (retryTimes < 10) {
                retryTimes++;
                try
                {
                    string path = GetQueuePath(BundleName);
                    var fileNameList = new List<string>();
                    var bundleFiles = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
                    lock (bundleFileNameQueue)
                    {
                        foreach (var fileName in bundleFileNameQueue.ToArray())
                        {
                            if (bundleFiles.GetBundleInfo(fileName).ContainsType ("outdated"))
                                fileNameList.Add("*" + fileName);
                            else
                                fileNameList.Add(fileName);
                        }
                    }
                    
                    string json = fastJSON.JSON.ToNiceJSON(fileNameList.ToArray());
                    using (StreamWriter writer = File.CreateText(path))
                        writer.Write(json);
                    ex = null;
                    break;
                }
                catch (Exception e)
                {
                    ex = e;
                    Debug.LogWarning(e.ToString(), e);
                }
                Thread.Sleep(1);
            }
            if (ex != null)
            {
                Debug.LogWarning(ex.ToString(), ex);
            }
            IsSaveBundleFileDownloadQueue = false;
        }


        /// <summary>
        /// Loads the bundle file download queue.
        /// </summary>
        void LoadBundleFileDownloadQueue()
        {
            // Restores the queue saved by SaveDownloadQueueFile. A "*" prefix is stripped, and the
            // outdated tag is added back to that file's info. Each name goes through
            // EnqueueBundleFile without saving, so files whose record is already Complete are not
            // queued again, and order ids follow the file order. A missing or empty file leaves
            // the queue untouched. Content that decodes to something other than an array gives an
            // empty queue.
            string path = GetQueuePath(BundleName);

            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                if (!string.IsNullOrEmpty(json))
                {
                    var savedNames = MiniJSON.jsonDecode(json) as ArrayList ?? new ArrayList();
                    if (savedNames != null)
                    {
                        var bundleFiles = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
                        bundleFileNameQueue = new List<string>();

                        foreach (var fileName in savedNames)
                        {
                            var tempfileName = fileName.ToString();
                            if (tempfileName.StartsWith("*"))
                            {
                                tempfileName = tempfileName.Substring(1);
                                var bfi = bundleFiles.GetBundleInfo(tempfileName);
                                bfi.Types.Add ("outdated");
                            }

                            EnqueueBundleFile(tempfileName, false, false, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues the request at lowest priority on the Main channel. The work item asks the
        /// request to download and then starts the streams or nudges them.
        /// </summary>
        public override void DownloadBundle(params string[] BundleTags)
        {
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, () => DownloadBundleImpl(BundleTags), WorkItemPriority.Lowest);
        }

        /// <summary>
        /// Same as DownloadBundle, but passes Order on to the request's Download.
        /// </summary>
        public void DownloadBundleWithOrder(int Order, params string[] BundleTags)
        {
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, () => DownloadBundleWithOrderImpl(Order, BundleTags), WorkItemPriority.Lowest);
        }

        private void DownloadBundleImpl(params string[] BundleTags)
        {
            RequestBundle(BundleTags).Download();
            ActivateDownloadStreams();
        }

        private void DownloadBundleWithOrderImpl(int Order, params string[] BundleTags)
        {
            RequestBundle(BundleTags).Download(Order);
            ActivateDownloadStreams();
        }

        public BundleDownloadRequest RequestBundle(params string[] BundleTags)
        {
            // The caller's array is copied into a new list, and the request manager returns the
            // request for that tag list.
            return BundleDownloadRequestManager.GetOrCreate(this, new List<string>(BundleTags));
        }

        protected override bool ExtractInitialBundles(string historyPath)
        {
            bool isBundleExtracted = false;

            // Initial bundles are extracted only when the setup progress reports enough free
            // space; otherwise this returns false without calling the base.
            if (GetSetupProgress().IsSpaceAvailableEnough)
                isBundleExtracted = base.ExtractInitialBundles(historyPath);

            return isBundleExtracted;
        }

        protected override void OnExtractInitialBundleFileStart(BundleFileInfo bfi)
        {
            base.OnExtractInitialBundleFileStart(bfi);

            // Keeps the file's progress record in step with the base extraction: Extracting at the
            // start, Complete at the end.
            var progress = this.BundleFileDownloadProgressManager.GetOrCreate(bfi);
            if (progress != null)
                progress.State = ProgressState.Extracting;
        }

        protected override void OnExtractInitialBundleFileComplete(BundleFileInfo bfi)
        {
            base.OnExtractInitialBundleFileComplete(bfi);

            var progress = this.BundleFileDownloadProgressManager.GetOrCreate(bfi);
            if (progress != null)
                progress.State = ProgressState.Complete;
        }

        protected override void OnDownloadingEachBundle(BundleFileInfo bundleInfo, long TotalSize = 0, long CurrentSize = 0)
        {
            // The record is updated before the base callback, so anything reading it from there
            // already sees Downloading and the current sizes.
            var progress = this.BundleFileDownloadProgressManager.GetOrCreate(bundleInfo);

            progress.State = ProgressState.Downloading;
            progress.TotalFileSize = TotalSize;
            progress.DownloadedFileSize = CurrentSize;

            base.OnDownloadingEachBundle(bundleInfo, TotalSize, CurrentSize);
        }

        protected override void OnExtractingBundle(BundleFileInfo bundleInfo, int TotalCount = 0, long TotalSize = 0, int CurrentCount = 0, long CurrentSize = 0)
        {
            var progress = this.BundleFileDownloadProgressManager.GetOrCreate(bundleInfo);

            progress.State = ProgressState.Extracting;
            progress.BytesToExtract = TotalCount;
            progress.ExtractedBytes = CurrentCount;

            base.OnExtractingBundle(bundleInfo, TotalCount, TotalSize, CurrentCount, CurrentSize);
        }

        protected override void OnExtractingBundle(string FileName, int TotalCount = 0, long TotalSize = 0, int CurrentCount = 0, long CurrentSize = 0)
        {
            // The manager is null after Dispose. In that case this overload skips the record
            // update but still passes the call on to the base.
            if (this.BundleFileDownloadProgressManager != null)
            {
                var progress = this.BundleFileDownloadProgressManager.GetOrCreate(FileName);

                progress.State = ProgressState.Extracting;
                progress.BytesToExtract = TotalCount;
                progress.ExtractedBytes = CurrentCount;
            }

            base.OnExtractingBundle(FileName, TotalCount, TotalSize, CurrentCount, CurrentSize);
        }

        protected override void OnMovingBundle(string FileName, int TotalMoved, int TotalFiles)
        {
            if (this.BundleFileDownloadProgressManager != null)
            {
                var progress = this.BundleFileDownloadProgressManager.GetOrCreate(FileName);

                // CanRequeue refuses the Moving state, so SortQueuedBundleFiles does not queue a
                // file again while it is being moved.
                progress.State = ProgressState.Moving;
                progress.TotalFilesToMove = TotalFiles;
                progress.TotalFilesMoved = TotalMoved;
            }

            base.OnMovingBundle(FileName, TotalMoved, TotalFiles);
        }

        /// <summary>
        /// Set by the first ActivateDownloadStreamsImpl. After that, activation only requeues
        /// errored files and nudges the streams.
        /// </summary>
        public bool IsStarted { get; protected set; }

        /// <summary>
        /// Activates the download streams.
        /// </summary>
        public void ActivateDownloadStreams()
        {
            // Does nothing when the new service is used; otherwise it queues the work and returns.
            if (UseNewBundleUpdateService)
                return;
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, ActivateDownloadStreamsImpl);
        }

        private void ActivateDownloadStreamsImpl()
        {
            // The auto-resume listener is attached on every activation, which has no extra effect
            // because the attach is idempotent. The first call activates both streams. Later calls
            // turn every queued file in Error back to Queued and ask each stream to proceed with
            // its next download.
            AttachConnectionDroppedEventForDownloadStreams();
            if (!IsStarted)
            {
                IsStarted = true;

                this.PrimaryDownloadStream.Activate();
                this.SecondaryDownloadStream.Activate();
            }
            else
            {
                ReplaceBundleFileDownloadState(ProgressState.Error, ProgressState.Queued);
                PrimaryDownloadStream.ProceedNextDownload();
                SecondaryDownloadStream.ProceedNextDownload();
            }
        }

        /// <summary>
        /// Deactivates the download streams.
        /// </summary>
        public void DeactivateDownloadStreams()
        {
            UnityEngine.Debug.Log("Deactivate Download Streams!!!");
            // Detaching first keeps a reconnection from restarting the streams that are being
            // stopped.
            DetachConnectionDroppedEventForDownloadStreams();

            PrimaryDownloadStream.Deactivate();
            SecondaryDownloadStream.Deactivate();
        }

        /// <summary>
        /// Resumes the download.
        /// </summary>
        public bool ResumeDownload()
        {
            UnityEngine.Debug.Log("Resume Download!!!!");
            // If the connection looks down, one test is run at once, and a connection that is
            // still missing returns false. Otherwise the method returns true, even when
            // ResumeDownloadImpl does nothing because the update check has not completed.
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                HttpRequest.TestInternetConnectionNow();

                if (!HttpRequest.IsInternetConnectionAvailable)
                {
                    return false;
                }
            }
            ResumeDownloadImpl();

            return true;
        }

        private void AutoResumeDownload()
        {
            // Called on reconnection; it resumes only while auto-resume is enabled.
            if (IsAutoResumeOnError)
                ResumeDownloadImpl();
        }

        private void SortQueuedBundleFiles()
        {
            // The name-queue lock is taken before the progress-queue lock. EnqueueBundleFile takes
            // the name lock and then, through EnqueueBundleFileDownloadProgress, the progress
            // lock, so this method and EnqueueBundleFile take the two locks in the same order.
            lock (bundleFileNameQueue)
            {
                lock (bundleFileDownloadProgressQueue)
                {
                    // Rebuilds both queues. The queued names and every installed file name are
                    // merged and sorted. Both the per-tag queues and the name list are then
                    // emptied before the names are enqueued again. Monitor locks are reentrant, so
                    // EnqueueBundleFile can take the locks already held on this thread.
                    var newBundleFileNameQueue = bundleFileNameQueue.Union(BundleHistoryInfo.FileNames).ToList();
                    newBundleFileNameQueue.Sort(BundleFilenameDownloadProgressComparer);

                    foreach (var tagName in bundleFileDownloadProgressQueue)
                    {
                        tagName.Value.Clear();
                    }

                    bundleFileNameQueue.Clear();

                    foreach (var fileName in newBundleFileNameQueue)
                    {
                        if (BundleUpdateInfo != null && BundleUpdateInfo.HasBundleInfo(fileName))
                        {
                            var updatedMd5 = BundleUpdateInfo.GetBundleInfo(fileName).Md5;
                            var localMd5 = BundleHistoryInfo.GetMd5(fileName);

                            // A name with current info is requeued when it is not installed, the
                            // installed md5 differs, or CanRequeue accepts its record's state. For
                            // example, a file with a matching md5 and a Complete record is left
                            // out, while one with a matching md5 and an Error record is requeued.
                            // Requeueing resets the record to Queued, even one that was
                            // Downloading or Extracting.
                            if (localMd5 == null
                                || localMd5 != updatedMd5
                                || CanRequeue(BundleFileDownloadProgressManager.GetOrCreate(fileName).State))
                            {
                                EnqueueBundleFile(fileName, false);
                            }
                        }
                        else if (CanRequeue(BundleFileDownloadProgressManager.GetOrCreate(fileName).State))
                        {
                            EnqueueBundleFile(fileName, false);
                        }
                    }
                }
            }
        }

        private bool CanRequeue(ProgressState state)
        {
            // Idle, Queued, Downloading, Extracting and Error can go back into the queue; Moving,
            // Complete and any other state cannot.
            switch (state)
            {
                case ProgressState.Idle:
                case ProgressState.Queued:
                case ProgressState.Downloading:
                case ProgressState.Extracting:
                case ProgressState.Error:
                    return true;
                case ProgressState.Moving:
                case ProgressState.Complete:
                default:
                    return false;
            }
        }

        private void ResumeDownloadImpl()
        {
            // Nothing resumes until the update check is complete; both ResumeDownload and
            // AutoResumeDownload pass through here.
            if (!IsCheckForUpdateComplete)
                return;

            ActivateDownloadStreams();
        }

        protected void ReplaceBundleFileDownloadState(ProgressState findState, ProgressState replaceState, bool activatedBundleTypesOnly = false)
        {
            // The query is deferred, so Count() and the foreach each run GetQueuedBundleFiles,
            // which sorts the queue, and the predicate again. The foreach walks a new list, so
            // enqueueing inside it does not disturb the walk. With activatedBundleTypesOnly set,
            // only files with an activated type match.
            var bundleFilesWithErrors = GetQueuedBundleFiles().Where(bundleFileInfo =>
            {
                return BundleFileDownloadProgressManager.GetOrCreate(bundleFileInfo).State == findState
                && (!activatedBundleTypesOnly || activatedBundleTypesOnly && bundleFileInfo.ContainsTypes(ActivatedBundleTypes));
            });

            if (bundleFilesWithErrors.Count() > 0)
            {
                foreach (var bundleFileInfo in bundleFilesWithErrors)
                {
                    BundleFileDownloadProgressManager.GetOrCreate(bundleFileInfo).State = replaceState;

                    // These files are already in the name queue, so EnqueueBundleFile only resets
                    // their record and does not push them into the tag queues.
                    // SortQueuedBundleFiles below rebuilds the tag queues, which puts them back
                    // where GetNextBundleFile can find them.
                    if (replaceState == ProgressState.Queued)
                        EnqueueBundleFile(bundleFileInfo, false, false, 0);
                }

                SortQueuedBundleFiles();
                SaveBundleFileDownloadQueue();
            }
        }

        public override void CheckForUpdate()
        {
            // When Unity reports no reachability, the handler's failure method is called directly
            // on this thread rather than through the main-thread dispatcher, and the base check is
            // skipped.
            if(!HttpRequest.UnityIsInternetReachable)
            {
                if (LaunchingHandler != null)
                {
                    LaunchingHandler.OnCheckForUpdateFailure();
                }
                return;
            }
            base.CheckForUpdate();
        }

        public void AsyncCheckForUpdate()
        {
            // Queues the check on the Main channel and returns at once.
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, CheckForUpdate);
        }

        public void AsyncCheckInitialBundle()
        {
            // Queues the local search on the Main channel and returns at once.
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, SearchBundleFilesForInitialDownload);
        }

        private bool IsWaitingForInternetConnectionTest;
        
        public void TryCheckForUpdate()
        {
            // Until the connection test has run, this method subscribes itself to the test event
            // and returns. The flag keeps it from subscribing more than once; it is
            // unsubscribed once the test has run.
            if (!IsInternetConnectionTested)
            {
                if (!IsWaitingForInternetConnectionTest)
                {
                    IsWaitingForInternetConnectionTest = true;
                    HttpRequest.OnInternetConnectionTested += this.TryCheckForUpdate;
                }
                return;
            }
            else
            {
                if (IsWaitingForInternetConnectionTest)
                    HttpRequest.OnInternetConnectionTested -= this.TryCheckForUpdate;
                IsWaitingForInternetConnectionTest = false;
            }

            // Once the connection test has run, the check itself is queued on the worker.
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, TryCheckForUpdateImpl);
        }

        private void TryCheckForUpdateImpl()
        {
            UnityEngine.Debug.Log(string.Format("TryCheckForUpdateImpl (<color=green>InternetAvailable: {0}</color>)", IsInternetConnectionAvailable+":"+NetworkStatus.NetworkReachability));
            // Online, the normal update check runs. Offline, the decision rests on local content.
            // With the new service, the handler is told of failure if outdated bundles are
            // missing; otherwise the game is entered if initial bundles are downloaded. Without
            // it, the local search runs, and an Error on the initial-bundle tracker raises the
            // not-enough-content event. A Complete combined tracker marks the check complete and
            // raises EnterGame, and any other state also raises the not-enough-content event.
            if (IsInternetConnectionAvailable)
            {
                CheckForUpdate();
            }
            else
            {
                if(UseNewBundleUpdateService)
                {
                    UnityEngine.Debug.Log("use nbus");
                    nbus.CheckOutdatedBundles();
                    if (!nbus.IsOutdatedBundleDownloaded && !IsInternetConnectionAvailable)
                    {
                        if (LaunchingHandler != null)
                            LaunchingHandler.OnCheckForUpdateFailure();
                    }
                    else if (nbus.IsInitialBundleDownloaded)
                    {
                        IsCheckForUpdateComplete = true;
                        if (EnterGame != null) EnterGame();
                    }
                    return;
                }
                SearchBundleFilesForInitialDownload();

                if (GetInitialBundleProgress().State == ProgressState.Error)
                {
                    if(NotEnoughContentToProceedAndNoInternetConnection!=null)NotEnoughContentToProceedAndNoInternetConnection(GetInitialBundleProgress());
                }
                else if (GetInitialDownloadProgress().State == ProgressState.Complete)
                {
                    IsCheckForUpdateComplete = true;
                    if(EnterGame!=null)EnterGame();
                }
                else
                {
                    if(NotEnoughContentToProceedAndNoInternetConnection!=null)NotEnoughContentToProceedAndNoInternetConnection(GetInitialBundleProgress());
                }
            }
        }

        private void TryCheckForUpdateWhenInternetIsUpAgain()
        {
            // Detaching before retrying lets each attach trigger at most one retry. A retry that
            // fails again attaches the listener once more through the error handlers.
            DetachConnectionDroppedEventForCheckForUpdate();
                
            TryCheckForUpdate();
        }

        public bool RetryCheckForUpdate()
        {
            // Returns false if a fresh test still finds no connection. On success, the reconnect
            // listener is attached and another test is started on the worker. The retry then runs
            // through TryCheckForUpdateWhenInternetIsUpAgain when HttpRequest raises
            // OnInternetConnectionAvailable.
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                HttpRequest.TestInternetConnectionNow();

                if (!HttpRequest.IsInternetConnectionAvailable)
                {
                    return false;
                }
            }
            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main, () =>
                                                                 { AttachConnectionDroppedEventForCheckForUpdate(); HttpRequest.TestInternetConnectionNow(); }
            );
            
            return true;
        }

        public override void ResetStatus()
        {
            // delete queue saved file
            string queuePath = GetQueuePath(BundleName);

            // The read-only flag is cleared first so File.Delete can remove the file, and the base
            // reset runs after the file is gone.
            if (File.Exists(queuePath))
            {
                // remove read-only attribute
                if ((File.GetAttributes(queuePath) & FileAttributes.ReadOnly) > 0)
                    File.SetAttributes(queuePath, FileAttributes.Normal);

                File.Delete(queuePath);
            }

            base.ResetStatus();
        }

        public override void Dispose()
        {
            // The streams are stopped first, which also detaches the auto-resume listener, and
            // only then are the references cleared. With the name queue null, EnqueueBundleFile
            // and DequeueBundleFile return early. The extracting-by-name and moving callbacks skip
            // their record update once the progress manager is null.
            DeactivateDownloadStreams();

            PrimaryDownloadStream = null;
            SecondaryDownloadStream = null;

            BundleDownloadRequestManager = null;
            BundleFileDownloadProgressManager = null;

            NewSetupProgress = null;
            NewCheckForUpdateProgress = null;

            activatedBundleTypes = null;
            InitialBundleDownloadProgress = null;
            UpdatedBundleDownloadProgress = null;
            
            InitialDownloadDownloadProgress = null;

            EnterGame = null;
            NotEnoughContentToProceedAndNoInternetConnection = null;
            bundleFileNameQueue = null;
            base.Dispose();
        }

        [Obsolete("please use ParallelBundleUpdateService.StatisticsCollector.LogEvent += StatisticsCollector.Instance.LogEvent instead", true)]
        public void AttachStatisticsCollector(object obj)
        {
        }

        object BundleFileLock = new object ();

        /// <summary>
        /// Activated bundle types.
        /// </summary>
        private List<string> activatedBundleTypes = new List<string>();

        /// <summary>
        /// Bundle file name queue.
        /// </summary>
        private List<string> bundleFileNameQueue = new List<string>();

        /// <summary>
        /// Bundle file download progress queue.
        /// </summary>
        private Dictionary<string, Queue<BundleFileDownloadProgress>> bundleFileDownloadProgressQueue = new Dictionary<string, Queue<BundleFileDownloadProgress>>()
        {
            { "initial", new Queue<BundleFileDownloadProgress>() },
            { "level", new Queue<BundleFileDownloadProgress>() },
            { "common", new Queue<BundleFileDownloadProgress>() },
            { "special", new Queue<BundleFileDownloadProgress>() },
            { "outdated", new Queue<BundleFileDownloadProgress>() }
        };

        /// <summary>
        /// Busy flag read and written only by SaveBundleFileDownloadQueue_Old, to keep two of its
        /// saves from writing at once.
        /// </summary>
        private bool IsSaveBundleFileDownloadQueue;
        /// <summary>
        /// lock object of file download queue
        /// </summary>
        object FileDownloadQueueLock = new object();

        /// <summary>
        /// Filled and closed in SearchBundleFilesForInitialDownload_Impl and reset by
        /// ResetBundleFileQueue.
        /// </summary>
        private BundleDownloadProgress InitialBundleDownloadProgress; 
        private BundleDownloadProgress UpdatedBundleDownloadProgress;
        private BundleDownloadProgress InitialDownloadDownloadProgress;
    }
}
