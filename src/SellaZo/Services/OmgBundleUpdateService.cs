/*
 * Drives game-side bundle downloading on top of the handler it inherits. Init applies settings and
 * stores the inherited ParallelBundleUpdateService in _pbus. The setup, check-for-update and
 * initial-download overrides pass events to an optional IOmgBundleUpdateServiceCallback and start
 * main-thread coroutines that poll progress. Each download entry point branches on
 * UseNewBundleUpdateService. The new path maps tags to files through BundleInfoDB and fetches each
 * file itself, tracking it in NewBundleDownloadProgressDict. The old path queues work on a small
 * SmartThreadPool and asks _pbus to download by tag. Level, contest and item presence is cached in
 * positive-only dictionaries, and callbacks to game code are posted through UIThreadDispatcher.
 * Init must run first, because most members use _pbus.
 */
using Amib.Threading;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using EvdaFen;
using EvdaFen.Diagnostics;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Threading;
using EvdaFen.WebService;
using SellaZo;
using SellaZo.Models.DB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace SellaZo.Services
{
    /// <summary>
    /// Sellazo bundle update service. For game logic calls
    /// </summary>
    public class OmgBundleUpdateService
        : AbstractParallelBundleUpdateServiceLaunchingHandler
    {
        /// <summary>
        /// Set once in Init from the inherited ParallelBundleUpdateService and null until then.
        /// That is why the small forwarding methods check it before use, while most download
        /// helpers assume it is set.
        /// </summary>
        private ParallelBundleUpdateService _pbus;

        public ParallelBundleUpdateService BundleUpdaterService
        {
            get
            {
                return _pbus;
            }
        }

        /// <summary>
        /// Returns false while _pbus is null, so before Init every branch takes the old path. After
        /// Init it mirrors the flag on _pbus, and that flag picks between the tag-based old
        /// downloads and the file-by-file new path in nearly every method below.
        /// </summary>
        public bool UseNewBundleUpdateService
        {
            get
            {
                if (_pbus != null)
                {
                    return _pbus.UseNewBundleUpdateService;
                }
                return false;
            }
        }

        /// <summary>
        /// Written only in the new-service branch of OnCheckForUpdateComplete, copied from nbus at
        /// that moment.
        /// </summary>
        public bool IsOutdatedBundlesDownloaded;
        /// <summary>
        /// Also copied in OnCheckForUpdateComplete. The completion handlers there read this copy,
        /// not the live nbus value, to decide whether a finished non-initial file may enter the
        /// game.
        /// </summary>
        public bool IsInitialBundleDownloaded;
        public GameController GameController;
        /// <summary>
        /// Static so it can be set before Init, which copies it into the CheckForUpdateSettings it
        /// applies. Changing it after Init does not affect the applied settings.
        /// </summary>
        public static BundleUpdateService.VersionHashMode VersionHashMode;
        public StreamWriter LogFileStream = null;

        //multi-thread pool
        private SmartThreadPool _stp;

        public void LogTofile(string msg)
        {

        }

        /// <summary>
        /// Created on first use and kept for the object's lifetime. It runs at most 4 and at least
        /// 1 worker thread at lowest priority, and idle workers retire after 10 seconds. Exceptions
        /// thrown inside queued work items are sent to Unity's LogException, so a failing old-path
        /// download helper is logged, not rethrown.
        /// </summary>
        private SmartThreadPool STP
        {
            get
            {
                if (_stp == null)
                {
                    STPStartInfo stpsi = new STPStartInfo();
                    stpsi.IdleTimeout = 10000; // Stop threads if they are idle for 10 seconds
                    stpsi.MaxWorkerThreads = 4;
                    stpsi.MinWorkerThreads = 1;
                    stpsi.ThreadPriority = System.Threading.ThreadPriority.Lowest;

                    _stp = new SmartThreadPool(stpsi);
                    _stp.ExceptionDelegate += UnityEngine.Debug.LogException;
                }
                return _stp;
            }
        }

        /// <summary>
        /// A plain void method, not a constructor. It logs a fixed marker line and then the
        /// exception through Unity's logger.
        /// </summary>
        public void OMGBundleUpdateService(Exception e)
        {
            UnityEngine.Debug.Log("OMGBUS Exception");
            UnityEngine.Debug.LogException(e);
        }

        /// <summary>
        /// Receiver for lifecycle events. Every forward checks it for null, so RemoveCB silences
        /// the callbacks without stopping any setup or download that is already running.
        /// </summary>
        IOmgBundleUpdateServiceCallback _callback;
        /// <summary>
        /// Static, so it counts OnEnterGame forwards across all instances. It only increases when a
        /// callback is registered at the time of the call.
        /// </summary>
        public static int OnEnterGameCall = 0;
        /// <summary>
        /// Counts cache misses in the single-tag IsBundleExist, meaning calls that had to ask
        /// _pbus.
        /// </summary>
        public int count = 0;
        /// <summary>
        /// Filled once by AllBundleTags and never reset, so later changes to the known tags are not
        /// seen.
        /// </summary>
        List<string> _allBundleTags = null;

        public NewBundleProgress CheckForUpdateProgress = new NewBundleProgress();

        /// <summary>
        /// Holds the combined progress of the last old-path recovery download started by
        /// CheckAndDownloadBundles_Threaded.
        /// </summary>
        private EvdaFen.WebService.BundleDownloadProgress BackupRestoreProgress;

        private object _CompleteCountLock = new object();

        /// <summary>
        /// Sets up bundle update service
        /// </summary>
        public override void Init()
        {
            // The settings ask for 2x images, the static texture quality and hash mode, ignoring
            // minor versions, and lookup by app code. _pbus is read only after ApplySettings, so
            // it captures the service instance as it stands once these settings are applied.
            string appCode = "omg";
            var settings = new CheckForUpdateSettings
            {
                ImageQuality = BundleUpdateService.ImageQuality._2x,
                Platform = BuildPlatform.GetCurrentPlatform(false),
                TextureQuality = NowTextureQuality,
                VersionHashMode = VersionHashMode,
                IgnoreMinorVersion = true,
                RequestMethod = GeneralBundleUpdateServiceWebService.RequestMethods.AppCode,
            };
            var revision = "default";
            this.ApplySettings(appCode, settings, revision, false);

            _pbus = ParallelBundleUpdateService;

            //OLD
            if (!UseNewBundleUpdateService)
            {
                // Only the old service gets the log hook and an explicit list of accepted bundle
                // types for its primary stream: initial, outdated, common and level. The new
                // service is left as ApplySettings configured it.
                ParallelBundleUpdateService.LogCallbackHandler += LogTofile;
                _pbus.PrimaryDownloadStream.SetAcceptedBundleTypes(new List<ParallelBundleUpdateService.BundleTypes>{
                    ParallelBundleUpdateService.BundleTypes.Initial,
                    ParallelBundleUpdateService.BundleTypes.Outdated,
                    ParallelBundleUpdateService.BundleTypes.Common,
                    ParallelBundleUpdateService.BundleTypes.Level,
                });
            }
        }

        /// <summary>
        /// Relays every statistics event raised through _pbus to the given collector, passing true
        /// as its third argument. Each call adds another handler, so calling twice reports every
        /// event twice. _pbus must already be set by Init.
        /// </summary>
        public void SetLogEvent(StatisticsCollector statService)
        {
            _pbus.StatisticsCollector.LogEvent+=(eventName, param)=>{
                statService.LogEvent(eventName,param,true);
            };
        }

        /// <summary>
        /// Sets up bundle update service for setting addresses
        /// </summary>
        /// <param name="cb">IOmgBundleUpdateServiceCallback object for when completed. Null if not needed</param>
        public void SetupBundleUpdateService(IOmgBundleUpdateServiceCallback cb)
        {
            // The callback is stored before SetupAsync starts, so lifecycle events raised during
            // setup can reach it. Before Init, only the callback is stored and no setup starts.
            _callback = cb;

            if (_pbus != null)
            {
                _pbus.SetupAsync();
            }
        }

        public void RemoveCB()
        {
            _callback = null;
        }

        /// <summary>
        /// Notifies the callback, then starts OnSetupUpdateProcess as a main-thread coroutine that
        /// reports setup progress until the setup ends.
        /// </summary>
        public override void OnSetupStart()
        {
            if (_callback != null)
            {
                _callback.OnSetupStart();
            }
            EvdaFen.Threading.UIThreadDispatcher.
                Instance.EnqueueOnMainThread(OnSetupUpdateProcess());
        }

        public override void OnSetupFailure()
        {
            if (_callback != null)
            {
                _callback.OnSetupFailure();
            }
        }

        public override void OnSetupComplete()
        {
            if (_callback != null)
            {
                _callback.OnSetupComplete();
            }
        }

        /// <summary>
        /// Fetches the setup progress object once and re-reads it every 0.1 seconds, forwarding its
        /// Progress value while the state is neither Complete nor Error. The final outcome is not
        /// reported here; OnSetupComplete and OnSetupFailure carry it.
        /// </summary>
        IEnumerator OnSetupUpdateProcess()
        {
            var currentProgress = _pbus.GetSetupProgress();
            while (true)
            {
                if (currentProgress.State == ProgressState.Complete)
                {
                    break;
                }

                if (currentProgress.State == ProgressState.Error)
                {
                    break;
                }

                if (_callback != null)
                {
                    _callback.OnSetupUpdateProcess(currentProgress.Progress);
                }


                yield return new ContinueAfterSeconds(0.1f);
            }
        }

        /// <summary>
        /// Does nothing until Init has set _pbus. Results come back through the OnCheckForUpdate
        /// overrides below.
        /// </summary>
        public void AsyncCheckForUpdate()
        {
            if (_pbus != null)
            {
                _pbus.AsyncCheckForUpdate();
            }
        }

        /// <summary>
        /// Does nothing until Init has set _pbus. The check itself runs inside the underlying
        /// service.
        /// </summary>
        public void AsyncCheckInitialBundle()
        {
            if (_pbus != null)
            {
                _pbus.AsyncCheckInitialBundle();
            }
        }

        #region Check

        /// <summary>
        /// Positive-only cache for the single-tag IsBundleExist, guarded by DictLock. A false
        /// result is never stored, so a missing bundle is asked about again on every call.
        /// </summary>
        public Dictionary<string, bool> BundleExistDict = new Dictionary<string, bool>();

        private object DictLock = new object();


        /// <summary>
        /// Reads the VIP level config for the given level and requests the level bundle named by
        /// its BundleLevel. _downloadLevelBundle then chooses the old or the new path.
        /// </summary>
        public void DownloadVipItem(int vipLevel)
        {
            VIPLevelConfig viplConfig = GameController.Instance.UserDataService.GetVIPLevelConfig(vipLevel);
            int bundleLevel = viplConfig.BundleLevel;
            _downloadLevelBundle(bundleLevel);
        }

        /// <summary>
        /// The argument is a bundle level and is passed straight to _downloadLevelBundle.
        /// </summary>
        public void DownloadMysterySetItem(int Level)
        {
            _downloadLevelBundle(Level);
        }

        #endregion
        #region Check
        /// <summary>
        /// Does nothing before Init. Progress and outcome arrive through the check-for-update
        /// overrides.
        /// </summary>
        public void TryCheckForUpdate()
        {
            if (_pbus != null)
            {
                _pbus.TryCheckForUpdate();
            }
        }

        /// <summary>
        /// Notifies the callback and starts OnCheckForUpdateProcess on the main thread to report
        /// progress while the check runs.
        /// </summary>
        public override void OnCheckForUpdateStart()
        {
            if (_callback != null)
            {
                _callback.OnCheckForUpdateStart();
            }

            EvdaFen.Threading.UIThreadDispatcher.
                Instance.EnqueueOnMainThread(OnCheckForUpdateProcess());
        }

        /// <summary>
        /// Notifies the callback and logs at error level. It is also reached locally when
        /// CheckForUpdateRetry is refused.
        /// </summary>
        public override void OnCheckForUpdateFailure()
        {
            if (_callback != null)
            {
                _callback.OnCheckForUpdateFailure();
            }

            Debug.LogError("OnCheckForUpdateFailure");
        }

        /// <summary>
        /// On the old service this only forwards completion to the callback. On the new service it
        /// never calls the callback's OnCheckForUpdateComplete. Instead it decides itself whether
        /// the game can be entered, possibly after downloading every file still queued in nbus.
        /// </summary>
        public override void OnCheckForUpdateComplete()
        {
            Debug.LogError("OnCheckForUpdateComplete");
            if (!UseNewBundleUpdateService)
            {
                if (_callback != null)
                {
                    _callback.OnCheckForUpdateComplete();
                }
            }
            //Differences between New&old:
            //OldLogic: Calling of must-update bundle checking is internal to backend and the functions is called when internal things are done
            //NewLogic: All the calls are forwarded backend, of which generated the event based on backend processes
            //So 
            //OldLogic: need to listen to events to reach next step (not the callback of download happening)
            //NewLogic: Directly use events, since its processes are included in the event
            if (UseNewBundleUpdateService)
            {
                Debug.Log(
                    _pbus.nbus.IsInitialBundleDownloaded + "::" +
                    _pbus.nbus.IsOutdatedBundleDownloaded);
                // Copies the nbus flags into the public fields. The completion handlers created
                // below read IsInitialBundleDownloaded from this copy.
                IsOutdatedBundlesDownloaded = _pbus.nbus.IsOutdatedBundleDownloaded;
                IsInitialBundleDownloaded = _pbus.nbus.IsInitialBundleDownloaded;

                if (IsOutdatedBundlesDownloaded && IsInitialBundleDownloaded)
                {
                    // Both initial and outdated content are present, so OnEnterGame is posted to
                    // the main thread and nothing is downloaded.
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                    {
                        OnEnterGame();
                    });
                }
                //If the initial bundle AND the outdated bundle are downloaded, then its done
                //else need to download necessary bundle
                else
                {
                    // Tests the live nbus flags again, not the copies taken above, before doing
                    // the two passes over the queued files.
                    if (!(_pbus.nbus.IsOutdatedBundleDownloaded && _pbus.nbus.IsInitialBundleDownloaded))
                    {
                        //The queue records and their progresses that are not downloaded so far
                        var sts = _pbus.nbus.GetQueuedBundleDict();
                        // Set in the first pass and compared in the completion handlers of the
                        // second. OnEnterGame is posted when the number of finished initial files
                        // equals this total. For example, with 3 queued initial entries, the third
                        // one to complete enters the game.
                        int initialBundleTotalCount = 0;
                        int downloadedInitialBundleCount = 0;
                        // A local lock shared by every completion closure below. Downloads finish
                        // on other threads, and all of them increment the same captured counter.
                        var bundleFileInfoDictLock = new object();
                        // First pass: total bytes needed for every queued entry that has a DB row,
                        // used in the disk-space check below.
                        long DiskSpaceRequired = 0;
                        foreach (var filePair in sts)
                        {
                            var path = filePair.Key;
                            // Keys ending in .bun are archives, looked up by bundle name and
                            // measured by the BundleSize of their first row. Any other key is a
                            // single file, looked up by file name and measured by FileSize.
                            var isBundle = (path.EndsWith(".bun"));
                            if (isBundle)
                            {
                                var BundleFileInfoList = BundleInfoDB.Instance.GetBundleInfoListByBundleName(path);
                                var zerothFile = BundleFileInfoList.FirstOrDefault();
                                // Entries whose row has a BundleInfoId of zero or less add neither
                                // size nor an initial count.
                                if (zerothFile.BundleInfoId > 0)
                                {
                                    DiskSpaceRequired += Convert.ToInt64(zerothFile.BundleSize);
                                    if (zerothFile.Types.Contains("initial"))
                                    {
                                        initialBundleTotalCount += 1;
                                    }
                                }
                            }
                            else
                            {
                                var BundleInfo = BundleInfoDB.Instance.GetBundleInfoByFileName(path);
                                if (BundleInfo.BundleInfoId > 0)
                                {
                                    if (BundleInfo.Types.Contains("initial"))
                                    {
                                        initialBundleTotalCount += 1;
                                    }
                                    DiskSpaceRequired += Convert.ToInt64(BundleInfo.FileSize);
                                }
                            }
                        }
                        // When offline, a connection-failed alert is posted on the main thread,
                        // but execution continues. The downloads below then fail at once in
                        // _DownloadBundleByBundleFileInfo and report through
                        // OnBundleDownloadError.
                        if (!HttpRequest.IsInternetConnectionAvailable)
                        {
                            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                            {
                                Cirrious.CrossCore.Mvx.Resolve<IMvxUserInteraction>().ShowAlert<AlertView>(
                                AlertFactory.CreateConnectionFailedAlert("4001"),
                                alert => { });
                            });
                        }
                        var diskFreeSpaceAvailable = BundleUpdateService.DiskSpaceAvailable;
                        // The requirement is reduced by 30 percent of OutdatedBundleSize, and the
                        // result is a float. For example, 500,000,000 queued bytes with an
                        // OutdatedBundleSize of 200,000,000 gives 500,000,000 − 60,000,000 =
                        // 440,000,000.
                        var requiredSize = (DiskSpaceRequired - _pbus.nbus.OutdatedBundleSize * 0.3F);
                        UnityEngine.Debug.Log("initialBundleTotalCount:" + initialBundleTotalCount);
                        // If free space is at or below that figure, only a not-enough-space alert
                        // is shown and nothing is downloaded. The flow then waits for some other
                        // call to continue.
                        if (diskFreeSpaceAvailable <= requiredSize)
                        {
                            Debug.Log(requiredSize);
                            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                            {
                                var alert = AlertFactory.CreateNotEnoughDiskSpaceAlert("4002", requiredSize);
                                Cirrious.CrossCore.Mvx.Resolve<IMvxUserInteraction>().ShowAlert<AlertView>(
                                alert,
                                _alert => { });
                            });

                        }
                        else
                        {
                            // Second pass: every queued key gets its own NewBundleProgress. Only
                            // keys found in the DB get a completion handler, and all keys are then
                            // requested.
                            foreach (var filePair in sts)
                            {
                                var downloadPath = filePair.Key;
                                var nbp = new NewBundleProgress();
                                var isBundle = (downloadPath.EndsWith(".bun"));
                                if (isBundle)
                                {
                                    var BundleFileInfoList = BundleInfoDB.Instance.GetBundleInfoListByBundleName(downloadPath);
                                    // An archive with no DB rows gets no completion handler, so
                                    // finishing it never leads to OnEnterGame from this code.
                                    if (BundleFileInfoList.Count > 0)
                                    {
                                        nbp.OnComplete += () =>
                                        {
                                            lock (bundleFileInfoDictLock)
                                            {
                                                // Only the first row's Types decides whether the
                                                // archive is initial. A non-initial archive enters
                                                // the game on completion only if
                                                // IsInitialBundleDownloaded was true when the check
                                                // ran.
                                                if (BundleFileInfoList.First().Types.Contains("initial"))
                                                {
                                                    downloadedInitialBundleCount += 1;
                                                    if (initialBundleTotalCount == downloadedInitialBundleCount)
                                                    {
                                                        EvdaFen.Threading.UIThreadDispatcher.Instance.
                                                            EnqueueOnMainThread(() =>
                                                            {
                                                                OnEnterGame();
                                                            });
                                                    }
                                                }
                                                else if (IsInitialBundleDownloaded)
                                                {
                                                    EvdaFen.Threading.UIThreadDispatcher.Instance.
                                                            EnqueueOnMainThread(() =>
                                                            {
                                                                OnEnterGame();
                                                            });
                                                }
                                            }
                                        };

                                    }

                                }
                                else
                                {
                                    // A single file follows the same counting rule as the archive
                                    // branch, using this row's Types. A row with a BundleInfoId of
                                    // zero or less gets no handler.
                                    var bundleFileInfo = BundleInfoDB.Instance.GetBundleInfoByFileName(downloadPath);
                                    if (bundleFileInfo.BundleInfoId > 0)
                                    {
                                        nbp.OnComplete += () =>
                                        {
                                            lock (bundleFileInfoDictLock)
                                            {
                                                if (bundleFileInfo.Types.Contains("initial"))
                                                {
                                                    downloadedInitialBundleCount += 1;
                                                    if (initialBundleTotalCount == downloadedInitialBundleCount)
                                                    {
                                                        EvdaFen.Threading.UIThreadDispatcher.Instance.
                                                            EnqueueOnMainThread(() =>
                                                            {
                                                                OnEnterGame();
                                                            });
                                                    }
                                                }
                                                else if (IsInitialBundleDownloaded)
                                                {
                                                    EvdaFen.Threading.UIThreadDispatcher.Instance.
                                                            EnqueueOnMainThread(() =>
                                                            {
                                                                OnEnterGame();
                                                            });
                                                }
                                            }
                                        };
                                    }
                                }
                                // Every key, matched or not, reports errors to
                                // OnBundleDownloadError and is requested with level 0, so no level
                                // caching happens for these downloads.
                                nbp.OnError += OnBundleDownloadError;
                                this._DownloadBundleByBundleFileInfo(downloadPath, 0, nbp);


                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs its checks on the main thread. An alert appears only when the connection is down;
        /// the other two branches only write a log line.
        /// </summary>
        private void OnBundleDownloadError()
        {
            Debug.LogError("OnBundleDownloadError");
            EvdaFen.Threading.UIThreadDispatcher.Instance.
                            EnqueueOnMainThread(() =>
                            {
                                if (!HttpRequest.IsInternetConnectionAvailable)
                            {

                                Debug.Log("OnBundleDownloadError:IsInternetConnectionAvailable");
                                var alert = AlertFactory.CreateConnectionFailedAlert("6001A");
                                Cirrious.CrossCore.Mvx.Resolve<IMvxUserInteraction>().ShowAlert<AlertView>(
                                alert,
                                _alert => { });
                            }
                            else if (BundleUpdateService.DiskSpaceAvailable > GetDiskSpaceRequired())
                            {
                                Debug.Log("OnBundleDownloadError:DiskSpaceAvailable");
                            }
                            else
                            {
                                Debug.Log("OnBundleDownloadError:nth");
                            }
                            });

        }

        private long GetDiskSpaceRequired()
        {
            return 0;
        }

        /// <summary>
        /// Polls the check-for-update progress every 0.1 seconds and forwards Progress. It stops
        /// only on Complete; an Error state keeps it polling.
        /// </summary>
        IEnumerator OnCheckForUpdateProcess()
        {
            var currentProgress = _pbus.GetCheckForUpdateProgress();
            while (true)
            {
                if (currentProgress.State == ProgressState.Complete)
                {
                    break;
                }

                if (_callback != null)
                {
                    _callback.OnCheckForUpdateProcess(currentProgress.Progress);
                }


                yield return new ContinueAfterSeconds(0.1f);
            }
        }

        /// <summary>
        /// If the inherited service refuses the retry, the local failure handler runs, which
        /// notifies the callback and logs.
        /// </summary>
        public void CheckForUpdateRetry()
        {
            if (!ParallelBundleUpdateService.RetryCheckForUpdate())
            {
                OnCheckForUpdateFailure();
            }
        }

        /// <summary>
        /// Notifies the callback and starts a main-thread poller for the initial download progress.
        /// </summary>
        public override void OnInitialDownloadStart()
        {
            if (_callback != null)
            {
                _callback.OnInitialDownloadStart();
            }

            EvdaFen.Threading.UIThreadDispatcher.
                Instance.EnqueueOnMainThread(OnInitialDownloadProcess());
        }

        /// <summary>
        /// Notifies the callback and logs at error level. InitialDownloadRetry also reaches this
        /// when a resume is refused.
        /// </summary>
        public override void OnInitialDownloadFailure()
        {
            if (_callback != null)
            {
                _callback.OnInitialDownloadFailure();
            }

            Debug.LogError("OnInitialDownloadFailure");
        }
        /// <summary>
        /// Notifies the callback, then writes an error-level log line that marks the completion.
        /// </summary>
        public override void OnInitialDownloadComplete()
        {
            if (_callback != null)
            {
                _callback.OnInitialDownloadComplete();
            }

            Debug.LogError("OnInitialDownloadComplete");
        }

        /// <summary>
        /// Same shape as the other pollers, but it ticks every 0.5 seconds and exits only when the
        /// state becomes Complete.
        /// </summary>
        IEnumerator OnInitialDownloadProcess()
        {
            var currentProgress = _pbus.GetInitialDownloadProgress();
            while (true)
            {
                if (currentProgress.State == ProgressState.Complete)
                {
                    break;
                }

                if (_callback != null)
                {
                    _callback.OnInitialDownloadProcess(currentProgress.Progress);
                }


                yield return new ContinueAfterSeconds(0.5f);
            }
        }

        /// <summary>
        /// A false return from ResumeDownload is treated as a failed initial download and goes
        /// through the failure override.
        /// </summary>
        public void InitialDownloadRetry()
        {
            if (!ParallelBundleUpdateService.ResumeDownload())
            {
                OnInitialDownloadFailure();
            }
        }

        /// <summary>
        /// Notifies the callback, then leaves a crash-reporter breadcrumb with the event name so
        /// the situation shows up in later reports.
        /// </summary>
        public override void OnNotEnoughContentToProceedAndNoInternetConnection()
        {

            if (_callback != null)
            {
                _callback.OnNotEnoughContentToProceedAndNoInternetConnection();
            }

            EvdaFenCrashReporter.Instance.LogBreadCrumbs("OnNotEnoughContentToProceedAndNoInternetConnection");
        }

        /// <summary>
        /// Retries the update check. If that is refused, the no-content event is raised again.
        /// Otherwise another initial-download poller is started on the main thread, alongside any
        /// poller already running.
        /// </summary>
        public void NotEnoughContentToProceedAndNoInternetConnection()
        {
            if (!ParallelBundleUpdateService.RetryCheckForUpdate())
            {
                OnNotEnoughContentToProceedAndNoInternetConnection();
            }
            else
            {
                EvdaFen.Threading.UIThreadDispatcher.
                Instance.EnqueueOnMainThread(OnInitialDownloadProcess());
            }
            
        }

        /// <summary>
        /// Counts and forwards only while a callback is registered. With no callback the event is
        /// dropped and OnEnterGameCall stays the same.
        /// </summary>
        public override void OnEnterGame()
        {
            if (_callback != null)
            {
                OnEnterGameCall++;
                _callback.OnEnterGame();
            }
        }

        /// <summary>
        /// Old service only. Unless background download is already running, it sets the static
        /// extraction timeout from the core count and then activates background download on _pbus.
        /// </summary>
        public void StartBackgroundDownload()
        {
            if (_pbus != null)
            {
                if (UseNewBundleUpdateService)
                {
                    return;
                }
                if (!_pbus.IsBackgroundDownloading)
                {
                    // Two or fewer processors get 50, all others 30. The value is static on
                    // BundleUpdateService, so it affects every user of that class.
                    if (EvdaFen.SystemInfo.ProcessorCount <= 2)
                    {
                        BundleUpdateService.ExtractTimeout = 50;
                    }
                    else
                    {
                        BundleUpdateService.ExtractTimeout = 30;
                    }
                    _pbus.ActivateBackgroundDownload();
                }
                
            }
        }

        /// <summary>
        /// Asks _pbus whether the tag is known. There is no null check here, so Init must have run.
        /// </summary>
        public bool IsTagExist(string bundleTag)
        {
            return _pbus.CheckTag(bundleTag);
        }

        /// <summary>
        /// Under DictLock, a cached true is returned at once. Otherwise the array overload asks
        /// _pbus, and only a true answer is cached. The lock is held across that call, so
        /// concurrent checks for different tags run one at a time.
        /// </summary>
        public bool IsBundleExist(string bundleTag)
        {
            lock (DictLock)
            {
                string[] bundleTags = { bundleTag };
                if (BundleExistDict.ContainsKey(bundleTag))
                {
                    return BundleExistDict[bundleTag];
                }
                count++;

                var result = IsBundleExist(bundleTags);

                if (result)
                {
                    BundleExistDict.Add(bundleTag, true);
                }
                return result;
            }
            
        }

        /// <summary>
        /// Returns false before Init. Otherwise IsBundleReady on _pbus decides for the whole set of
        /// tags together.
        /// </summary>
        public bool IsBundleExist(string[] bundleTag)
        {
            if (_pbus == null)
            {
                return false;
            }

            return _pbus.IsBundleReady(bundleTag);
        }

        /// <summary>
        /// Returns at once on the new service. Otherwise it wraps the tag in an array for the
        /// overload below.
        /// </summary>
        public void StartDownloadBundle(string bundleTag)
        {
            if (UseNewBundleUpdateService)
            {
                return;
            }
            var tags = new string[] { bundleTag };
            StartDownloadBundle(tags);
        }

        /// <summary>
        /// Queues a work item on STP that copies the tags into a list, makes sure background
        /// download is active, and then asks _pbus to download them. The caller returns before any
        /// of this runs.
        /// </summary>
        public void StartDownloadBundle(string[] bundleTag)
        {
            STP.QueueWorkItem(() =>
                {
                    var _tags = new List<string>();
                    
                    foreach (var tag in bundleTag)
                    {
                        _tags.Add(tag);
                    }
                    
                    StartBackgroundDownload();
                    _pbus.DownloadBundle(_tags.ToArray());
                });

            
        }

        /// <summary>
        /// Returns a whole percentage. It is 100 when IsBundleExist reports the tag ready, and that
        /// positive answer is also cached. Otherwise Progress is multiplied by 100 and truncated,
        /// so 0.456 becomes 45. With no progress object the result is 0.
        /// </summary>
        public int GetDownloadProcess(string tag)
        {
            Debug.Log("GetDownloadProcess");
            if (IsBundleExist(tag))
            {
                return 100;
            }

            var process = _pbus.GetBundleDownloadProgress(new string[] { tag });
            if (process != null)
            {
                return (int)(process.Progress * 100);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The out values default to 0 and Idle, so callers get defined values when _pbus returns
        /// no progress object for the tag.
        /// </summary>
        public void GetDownloadProcessInfoByTag(string tag, out float process, out ProgressState ps)
        {
            Debug.Log("GetDownloadProcessInfoByTag");
            process = 0;
            ps = ProgressState.Idle;
            var progress = _pbus.GetBundleDownloadProgress(new string[] { tag });
            if (progress != null)
            {
                ps = progress.State;
                process = progress.Progress;
            }
        }

        #endregion

        #region Download


        /// <summary>
        /// Fetched once from nbus or from _pbus, depending on the service flag at the first read.
        /// That first result is kept for the object's life, even if the flag or the known tags
        /// change later.
        /// </summary>
        public List<string> AllBundleTags
        {
            get
            {
                if (UseNewBundleUpdateService)
                {
                    if (_allBundleTags == null)
                    {
                        _allBundleTags = _pbus.nbus.GetAllTags();
                    }
                    return _allBundleTags;
                }
                if (_allBundleTags == null)
                {
                    _allBundleTags = _pbus.GetAllTags();
                }

                return _allBundleTags;
            }
        }

        //CONTEST:
        public const string ContestBgTag = "contest-bg-{0}";
        /// <summary>
        /// The three contest format strings each take a contest id. For example,
        /// string.Format(ContestAssetTag, 12) gives contest-item-textures-12. Background, texture
        /// and thumbnail tags are always built together per contest.
        /// </summary>
        public const string ContestAssetTag = "contest-item-textures-{0}";
        public const string ContestAssetThumbnailTag = "contest-item-thumbnails-{0}";

        /// <summary>
        /// Makes DownloadLevelBundleLevelUp log its bundle-download-level statistic only on its
        /// first call per instance.
        /// </summary>
        private bool sentStats=false;
        /// <summary>
        /// Positive-only cache keyed by contest id. On a miss, the contest's MoodboardPath is
        /// checked on disk, and the id is cached only when that file exists. A missing file is
        /// checked again on every call.
        /// </summary>
        public bool IsContestBgDownloaded(SellaZo.Models.DB.Contest contest)
        {
            if (IsContestBgDownloadedDict.ContainsKey(contest.ContestId))
            {
                return true;
            }
            else
            {
                if (FileRequestManager.FileExists(contest.MoodboardPath))
                {
                    if (!IsContestBgDownloadedDict.ContainsKey(contest.ContestId))
                    {
                        IsContestBgDownloadedDict.Add(contest.ContestId, true);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Keys are contest ids whose background was seen on disk. Values are always true.
        /// </summary>
        private Dictionary<int,bool> IsContestBgDownloadedDict = new Dictionary<int, bool>();

        //ITEM
        public const string ItemAsset = "item-textures-{0}";
        public const string ItemAssetThumbnail = "item-thumbnails-{0}";

        /// <summary>
        /// Positive-only cache for IsItemExist, keyed by item id. Writes happen under itemDictLock.
        /// </summary>
        private Dictionary<int,bool> IsItemExistDict = new Dictionary<int, bool>();
        private object itemDictLock = new object();
        /// <summary>
        /// An item counts as present only when both its SolvavoFileName and its Thumbnail exist
        /// according to FileRequestManager. Once cached as true, it is never checked again, so
        /// files removed later still report true.
        /// </summary>
        public bool IsItemExist(SellaZo.Models.DB.Item item)
        {
            if (IsItemExistDict.ContainsKey(item.ItemId))
            {
                return true;
            }
            else
            {
                if (FileRequestManager.FileExists(item.SolvavoFileName) &&
                    FileRequestManager.FileExists(item.Thumbnail))
                {
                    lock (itemDictLock)
                    {
                        if (!IsItemExistDict.ContainsKey(item.ItemId))
                        {
                            IsItemExistDict.Add(item.ItemId, true);
                        }
                    }


                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        //Level Bundle Downloading

        private object _NewBundleDownloadProgressDictLock = new object();
        /// <summary>
        /// One entry per file or archive name requested on the new path, guarded by
        /// _NewBundleDownloadProgressDictLock. It is the duplicate-request guard in
        /// _DownloadBundleByBundleFileInfo and the data source for GetDownloadFilesStatus and
        /// GetDownloadProgress.
        /// </summary>
        public Dictionary<string, NewBundleDownloadProgress> NewBundleDownloadProgressDict = new Dictionary<string, NewBundleDownloadProgress>();

        /// <summary>
        /// Guards IsLevelBundleDownloadedDict, which is written from pool threads, download
        /// callbacks and the main thread.
        /// </summary>
        private object ILBDDLock = new object();
        /// <summary>
        /// Levels whose bundle is known to be downloaded, filled by both paths. Only the keys
        /// matter, since every write stores true. It feeds IsLevelBundleDownloaded on the old
        /// service, GetLowestNotDownloadedLevelBundle, and the skip check in _downloadLevelBundle.
        /// </summary>
        private Dictionary<int, bool> IsLevelBundleDownloadedDict = new Dictionary<int, bool>();		

        /// <summary>
        /// On a lowest-priority thread, builds one ordered list of tags and then requests them in
        /// that order: voted contests, the next level, enterable contests, levels from the given
        /// one up to the look-ahead bound, unlocked finished contests, and finished contests with
        /// missing assets. Each entry goes through _DownloadBundleByTag.
        /// </summary>
        public void DownloadBundlePriority_new(int level)
        {

            ThreadService.StartThread("downloadBundle", () =>
            {
                var TagsToDownloadWithDownloadLevl = new List<TagToDownload>();

                //download the contests we can do first
                int downloadContestLimit = 2;

                // The ACP load location raises the voted-contest limit from 2 to 10.
                if (HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenACP)
                    downloadContestLimit = 10;

                // Voted contests are sorted by ascending AverageVotedCount, so the least-voted
                // come first. Each one adds three tags.
                var votableContestList = GameController.ContestService.GetVoteList().OrderBy(x => x.AverageVotedCount).ToList();
                int downloadCount = 0;
                string bundleName = string.Empty;
                for (int i = 0; i < votableContestList.Count; i++)
                {
                    var contest = votableContestList[i];
                    bundleName = string.Format(ContestBgTag, contest.ContestId);
                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0));

                    bundleName = string.Format(ContestAssetTag, contest.ContestId);
                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0));

                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0));
                    downloadCount++;
                    // The limit counts contests, not tags. With a limit of 2, the six tags of the
                    // first two contests are added.
                    if (downloadContestLimit > 0 && downloadCount >= downloadContestLimit)
                        break;
                }

                
                bundleName = string.Format("level-{0}", (level + 1));
                // The next level is listed with level + 1 as its level number, so finishing it
                // updates the level cache and CurrentBundleLevel.
                TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, level + 1));

                var ContestList = GameController.ContestService.GetEnterList(-1);
                for (int i = 0; i < ContestList.Count; i++)
                {
                    var contest = ContestList[i];

                    bundleName = string.Format(ContestBgTag, contest.ContestId);
                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0));

                    bundleName = string.Format(ContestAssetTag, contest.ContestId);
                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0));

                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);

                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0));
                }

		        // The range is inclusive. For example, level 5 with UserLevel 7 and
		        // BundleDownloadLevel 2 lists level-5 through level-9. It can overlap the
		        // next-level entry added above.
		        for (int lvl = level; lvl <= this.GameController.UserDataService.UserData.UserLevel + GameController.Instance.BundleDownloadLevel; lvl++)
		        {
                    bundleName = string.Format("level-{0}", lvl);
                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, lvl));
		        }

                //download contest
                //CONTEST
                var allFinishedContests = new List<SellaZo.Models.DB.Contest>(GameController.ContestService.AllFinishContestList);
                var joinedFinishContests = GameController.ContestService.JoinedFinishContest;
                var unlockedFinishContests = new List<SellaZo.Models.DB.Contest>();
                // A finished contest counts as unlocked if the user joined it, in which case the
                // joined record is used. Otherwise it counts if the user has already unlocked its
                // reward item.
                for (int i = 0; i < allFinishedContests.Count;i++)
                {
                    var contest = allFinishedContests[i];
                    var joinedContest = joinedFinishContests.Where(x => x.ContestId == contest.ContestId).FirstOrDefault();
                    if (joinedContest != null)
                    {
                        unlockedFinishContests.Add(joinedContest);
                    }
                    else
                    {
                        var rewardItemId = contest.RewardGreatValue;
                        if (GameController.UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), rewardItemId))
                        {
                            unlockedFinishContests.Add(contest);
                        }
                    }
                }

                for (int i = 0; i < unlockedFinishContests.Count;i++)
                {
                    var contest = unlockedFinishContests[i];
                    var rewardItemId = contest.RewardGreatValue;
                    var item = GameController.UserDataService.GetItem(rewardItemId);
                    var Equipable = IsItemExist(item);


                    bundleName = string.Format(ContestAssetTag, contest.ContestId);
                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0));

                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0));
                }
                

                //Check items(?)
                allFinishedContests = new List<SellaZo.Models.DB.Contest>(GameController.ContestService.AllFinishContestList);
                downloadCount = 0;
                int DownloadContestAssetLimit = 20;
                // Up to 20 finished contests are listed if their textures or thumbnails are
                // missing in nbus, or if their reward item's files are absent. A contest counts
                // toward the 20 only when it added at least one tag.
                for (int i = 0; i < allFinishedContests.Count; i++)
                {
                    var contest = allFinishedContests[i];
                    var CanResumeDownlod = false;

                    //download Assets

                    bundleName = string.Format(ContestAssetTag, contest.ContestId);
                    var rewardItemId = contest.RewardGreatValue;
                    var item = GameController.UserDataService.GetItem(rewardItemId);
                    var Equipable = IsItemExist(item);
                    // These entries pass checkedHistory false, so _DownloadBundleByTag skips its
                    // already-downloaded test and goes straight to per-file download. Files
                    // already in flight are still stopped by the progress dictionary.
                    if (!_pbus.nbus.IsBundleDownloadedByTag(bundleName) || !Equipable)
                    {
                        TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0, false, false));
                        CanResumeDownlod = true;
                    }

                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    if (!_pbus.nbus.IsBundleDownloadedByTag(bundleName) || !Equipable)
                    {
                        TagsToDownloadWithDownloadLevl.Add(GetTagToDownload(bundleName, 0, false, false));
                        CanResumeDownlod = true;
                    }

                    if (CanResumeDownlod)
                    {
                        downloadCount++;
                    }

                    if (downloadCount >= DownloadContestAssetLimit)
                        break;
                }

                // Requests run in list order from this single thread. Each call returns once its
                // files are queued, not when they finish.
                for (int i = 0; i < TagsToDownloadWithDownloadLevl.Count;i++ )
                {
                    _DownloadBundleByTag(TagsToDownloadWithDownloadLevl[i].Tag, TagsToDownloadWithDownloadLevl[i].NewBundleProgress, TagsToDownloadWithDownloadLevl[i].Level, TagsToDownloadWithDownloadLevl[i].ForceDownload, TagsToDownloadWithDownloadLevl[i].CheckedHistory);
                }

            },
            EvdaFen.Threading.WorkItemPriority.Lowest);

        }

        /// <summary>
        /// [ MUST ] Handle download of invoke bundle background bundles in a prioritize manner.
        /// </summary>
        public void DownloadBundlePriority(int level)
        {
            // Returns at once on the new service. The steps below use the old pool-based helpers.
            if (UseNewBundleUpdateService)
            {
                return;
            }
            //This logic is reordered. Votable contests bundles are needed by the next level up. So Votable contests are downloaded first, then the rest.
            _downloadVotableContests(0);
            // The call above passes 0, which removes the voted-contest limit, because the limit
            // applies only when it is greater than zero. The ACP location still overrides it to
            // 10.
            _downloadLevelBundle(level + 1);
            _downloadEnterableContests();
            // Later levels start at level + 2, after the enterable contests, and run up to
            // UserLevel + BundleDownloadLevel.
            DownloadLevelBundleLevelUp(level + 2);
            _downloadJoinedFinishContestAssets();
            _downloadFinishedContestAssets();
        }

        /// <summary>
        /// Requests levels 1 through level inclusive, so a level below 1 requests nothing.
        /// </summary>
        public void DownloadLevelBundleStartGame(int level)
        {
            for (int lvl = 1; lvl <= level; lvl++)
            {
                _downloadLevelBundle(lvl);
            }
        }

        /// <summary>
        /// The first call per instance also logs a statistic. It then requests each level from the
        /// given one through UserLevel + BundleDownloadLevel inclusive; none are requested if the
        /// start is above that bound.
        /// </summary>
        public void DownloadLevelBundleLevelUp(int level)
        {
            if(!sentStats)
            {
                sentStats = true;
                Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogBundleDownloadLevel();
            }
            for (int lvl = level; lvl <= this.GameController.UserDataService.UserData.UserLevel + GameController.Instance.BundleDownloadLevel; lvl++)
            {
                _downloadLevelBundle(lvl);
            }
        }

        /// <summary>
        /// For each configured early-deal id, looks up its special deal and requests the bundle
        /// level that deal needs. Repeated levels are passed through unchanged, and the download
        /// helpers decide what to skip.
        /// </summary>
        public void DownloadwUnlockEarlyDealBundle()
        {
            for (int i = 0; i < GameController.Instance.UnlockEarlyDealIds.Length; i++)
			{
                var BoutiqueId = GameController.Instance.UnlockEarlyDealIds[i];
                var specialDeal = GameController.Instance.UserDataService.GetSpecialDeal(BoutiqueId);
                _downloadLevelBundle(specialDeal.MinBundleLevel);

			}
        }

        /// <summary>
        /// Requests the bundle level of every special deal, in list order. As above, duplicates are
        /// left for the download helpers to filter.
        /// </summary>
        public void DownloadwAllDealBundle()
        {
            var specialDeals = GameController.Instance.UserDataService.GetSpecialDeals();
            for (int i = 0; i < specialDeals.Count;i++)
            {
                _downloadLevelBundle(specialDeals[i].MinBundleLevel);
            }
        }

        /// <summary>
        /// Static default that Init copies into the applied settings. Set it before Init for it to
        /// take effect.
        /// </summary>
        public static BundleUpdateService.TextureQuality NowTextureQuality = BundleUpdateService.TextureQuality.hd_pvretc1;

        /// <summary>
        /// Builds one message from the error type, error text, progress and state and logs it at
        /// error level. It is attached only to old-path level downloads.
        /// </summary>
        private void OnBundleError(IStateAndProgress stateAndProgress)
        {
            var msg = string.Empty;
            msg += string.Format("Error Type: {0}\n", stateAndProgress.ErrorType.ToString());
            msg += string.Format("Error Msge: {0}]n", stateAndProgress.GetErrorMessage());
            msg += string.Format("Progress : {0}]n", stateAndProgress.Progress.ToString());
            msg += string.Format("State : {0}]n", stateAndProgress.State.ToString());
            Debug.LogError(msg);
        }
        /// <summary>
        /// Spreads one caller progress over many tags. A shared inner progress is used for every
        /// file. Each time any file completes, it asks nbus about every tag and calls the caller's
        /// OnComplete only when all report downloaded. That can happen more than once if more files
        /// finish later, so callers need their own once-only guard.
        /// </summary>
        private void _DownloadBundleByTags(Dictionary<string, int> tagsToDownloadWithLevel, NewBundleProgress newBundleProgress, bool forceDownload = false, bool needCheckDownloadHistory = true)
        {
            NewBundleProgress _nbp = new NewBundleProgress();

            // Delegates are immutable, so this copies the current handler lists. Handlers added to
            // newBundleProgress after this point are not seen by _nbp.
            _nbp.OnError = newBundleProgress.OnError;
            _nbp.OnProgressChanged = newBundleProgress.OnProgressChanged;

            _nbp.OnComplete += () =>
                {
                    bool completeAll = true;
                    foreach (var tag in tagsToDownloadWithLevel.Keys)
                    {
                        if (!_pbus.nbus.IsBundleDownloadedByTag(tag))
                        {
                            completeAll = false;
                            break;
                        }
                    }
                    if (completeAll)
                    {
                        newBundleProgress.OnComplete();
                    }
                };

            foreach (var keyValuePair in tagsToDownloadWithLevel)
            {
                _DownloadBundleByTag(keyValuePair.Key, _nbp, keyValuePair.Value, forceDownload, needCheckDownloadHistory);
            }
                  
        }

        /// <summary>
        /// Turns a tag into distinct bundle names through BundleInfoDB and requests each one
        /// through _DownloadBundleByBundleFileInfo with the same progress. A tag with no DB rows
        /// completes at once. lvl 0 means no level bookkeeping.
        /// </summary>
        private void _DownloadBundleByTag(string bundleTag, NewBundleProgress newBundleProgress, int lvl = 0, bool forceDownload = false,bool checkDownloaded=true)
        {
            
            List<string> bundleInfoNames = new List<string>();
            if (BundleInfoDB.Instance.GetBundleInfosByTags(bundleTag).Count > 0)
            {

                if (checkDownloaded)
                {

                    // forceDownload only matters here. When checkDownloaded is false, the whole
                    // test is skipped and forceDownload has no effect.
                    if (_pbus.nbus.IsBundleDownloadedByTag(bundleTag) && !forceDownload)
                    {
                        // An already-present level bundle still updates the level cache and raises
                        // CurrentBundleLevel if it was lower, then completes without downloading.
                        if (lvl > 0)
                        {
                            lock (ILBDDLock)
                            {
                                if (!IsLevelBundleDownloadedDict.ContainsKey(lvl))
                                {
                                    IsLevelBundleDownloadedDict.Add(lvl, true);
                                }
                            }


                            if (this.GameController.UserDataService.UserStatLogger.CurrentBundleLevel < lvl)
                            {
                                this.GameController.UserDataService.UserStatLogger.CurrentBundleLevel = lvl;
                            }
                        }
                        if (newBundleProgress != null && newBundleProgress.OnComplete != null)
                        {
                            newBundleProgress.OnComplete();
                        }
                        return;
                    }
                }

                var BundleFileInfoList = BundleInfoDB.Instance.GetBundleInfosByTags(bundleTag);
                for (int i = 0; i < BundleFileInfoList.Count; i++)
                {
                    var BundleFileInfo = BundleFileInfoList[i];
                    // Several file rows can share one bundle name. De-duplicating means each
                    // archive is requested once per call.
                    if (!bundleInfoNames.Contains(BundleFileInfo.BundleName))
                    {
                        bundleInfoNames.Add(BundleFileInfo.BundleName);
                    }
                }

                for (int i = 0; i < bundleInfoNames.Count; i++)
                {
                    // Declared inside the loop body, so each closure below captures its own name.
                    string bundleInfoName = bundleInfoNames[i];
                    // Each name adds its own logger to the shared OnError, so one error logs every
                    // name subscribed to that progress so far.
                    newBundleProgress.OnError += () =>
                    {
                        Debug.Log(bundleInfoName + " download error");
                    };
                    this._DownloadBundleByBundleFileInfo(bundleInfoName, lvl, newBundleProgress);
                }

            }
            else
            {
                if (newBundleProgress != null && newBundleProgress.OnComplete != null)
                {
                    newBundleProgress.OnComplete();
                }
            }
			
        }

        /// <summary>
        /// Fetches one file or archive on the new path. Offline or low disk space raises OnError. A
        /// negative BundleInfoId completes at once. A name already queued, downloading or complete
        /// returns silently. Otherwise it queues the name in nbus, builds the URL, and starts
        /// either a plain download that is then moved into streaming assets, or a download with
        /// extraction. Success updates the dictionary, the queue, the history and the level cache,
        /// then calls OnComplete.
        /// </summary>
        private void _DownloadBundleByBundleFileInfo(string bundleInfoName, int lvl, NewBundleProgress newBundleProgress)
        {
            //can't download files without internet
            if (!HttpRequest.IsInternetConnectionAvailable)
            {
                if (newBundleProgress != null && newBundleProgress.OnError != null)
                {
                    newBundleProgress.OnError();
                }
                return;
            }
            // IsBundle is true when the name does not end in .bun. Those names are looked up by
            // file name; .bun names are looked up by bundle name, using the first row.
            var IsBundle = !bundleInfoName.EndsWith(".bun");
            BundleInfo bundleInfo = default(BundleInfo);
            if (IsBundle)
            {
                bundleInfo = BundleInfoDB.Instance.GetBundleInfoByFileName(bundleInfoName);
            }
            else
            {
                bundleInfo = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleInfoName).FirstOrDefault();
            }
            // A negative BundleInfoId means there is nothing to fetch, so the call counts as
            // complete.
            if (bundleInfo.BundleInfoId < 0)
            {
                if (newBundleProgress != null && newBundleProgress.OnComplete != null)
                {
                    newBundleProgress.OnComplete();
                }
                return;
            }
            
            // For the space check, a single file needs its FileSize and an archive needs twice its
            // BundleSize. For example, a 40,000,000-byte archive needs more than 80,000,000 bytes
            // free; an exactly equal amount fails.
            var requireSpace = Convert.ToInt64(bundleInfo.BundleSize);
            if (IsBundle)
            {
                requireSpace = Convert.ToInt64(bundleInfo.FileSize);
            }
            else {
                requireSpace *= 2;
            }
            if (BundleUpdateService.DiskSpaceAvailable <= requireSpace)
            {
                if (newBundleProgress != null && newBundleProgress.OnError != null)
                {
                    newBundleProgress.OnError();
                }
                return;
            }
            // The name is claimed under the lock. A new name gets an entry and proceeds, and an
            // entry in DownloadError is retried. Any other state returns without calling either
            // handler, so that caller's progress never hears about this file.
            lock (_NewBundleDownloadProgressDictLock)
            {
                if (!NewBundleDownloadProgressDict.ContainsKey(bundleInfoName))
                {
                    NewBundleDownloadProgressDict.Add(bundleInfoName, new NewBundleDownloadProgress(null, null, null));
                }
                else if (NewBundleDownloadProgressDict[bundleInfoName].DownloadState != NewBundleDownloadProgress.BundleDownloadState.DownloadError)
                {
                    return;
                }
            }
            // Marks the name as queued in nbus before the download starts. Both success handlers
            // call RemoveFromQueue to undo this.
            _pbus.nbus.EnqueueBundleFile(bundleInfoName, NewBundleUpdateService.BundleQueueState.New, true);


            var baseUrl = HttpRequest.ServerUrl + "bundles/omg/sources/";
            if (EvdaFen.Net.HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenCloud)
            {
                baseUrl = HttpRequest.ServerUrl + "bundles/omg/bundles/";
            }
            else
            {
                baseUrl = HttpRequest.ServerUrl + "bundles/acp/Download/omg/bundles/";
            }
            // The first two application version parts, joined by a dot, and then VersionHash are
            // added as folders. For example, parts 3 and 2 add 3.2/.
            baseUrl += string.Format("{0}.{1}/", ApplicationDetails.CurrentDetails.GetApplicationVersion()[0], ApplicationDetails.CurrentDetails.GetApplicationVersion()[1]);
            baseUrl += _pbus.nbus.VersionHash + "/";
            // DownloadMissingFile passes null. A fresh progress lets the handlers below run
            // without null checks.
            if (newBundleProgress == null)
            {
                newBundleProgress = new NewBundleProgress();
            }
            HTTPRequestFileDownloader fd = null;
            if (IsBundle)
            {
                // An .assetbundle name gets a category folder from its prefix: Furniture,
                // DisplayGraphic, Wallpaper, FloorTile or Shop, with Accessories, Cosmetic and
                // Magazine all mapped to Props. On the cloud location the folder comes from
                // GameController's FurnitureDownloadPath. Other single files use a fixed
                // streaming-assets folder.
                if (bundleInfoName.EndsWith(".assetbundle"))
                {
                    var bundleFileName = string.Empty;
                    if (bundleInfoName.StartsWith("Furniture"))
                    {
                        bundleFileName = "Furniture";
                    }
                    else if (bundleInfoName.StartsWith("DisplayGraphic"))
                    {
                        bundleFileName = "DisplayGraphic";
                    }
                    else if (bundleInfoName.StartsWith("Wallpaper"))
                    {
                        bundleFileName = "Wallpaper";
                    }
                    else if(bundleInfoName.StartsWith("Accessories") || bundleInfoName.StartsWith("Cosmetic") || bundleInfoName.StartsWith("Magazine"))
                    {
                        bundleFileName = "Props";
                    }
                    else if (bundleInfoName.StartsWith("FloorTile"))
                    {
                        bundleFileName = "FloorTile";
                    }else if(bundleInfoName.StartsWith("Shop"))
                    {
                        bundleFileName = "Shop";
                    }

                    if (HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenCloud)
                    {
                       baseUrl = HttpRequest.ServerUrl + "bundles/omg/AssetBundles/";
                        bundleFileName = GameController.Instance.FurnitureDownloadPath;
                    }
                    else
                    {
                        baseUrl = HttpRequest.ServerUrl + "bundles/acp/Projects/SellaZo/SellaZo/";
                    }

                    baseUrl = string.Format("{0}{1}/",baseUrl, bundleFileName);
                }
                else
                {
                    baseUrl = HttpRequest.ServerUrl + "bundles/acp/Projects/SellaZo/SellaZo/StreamingAssets/";
                }
                baseUrl = string.Format("{0}{1}", baseUrl, bundleInfoName);
                // Files download into a temporary folder keyed by VersionHash. CopyFileDirectly
                // then moves them into streaming assets.
                var downloadPath = StoragePath.Instance.TemporaryPath + "/" + _pbus.nbus.VersionHash + "/" + bundleInfoName;
                fd = _pbus.nbus.DownloadFile(baseUrl, downloadPath, success =>
                {
                    if (success)
                    {
                        //copy file and set to download complete
                        CopyFileDirectly(bundleInfoName,downloadPath);
                        // Checks that the move worked. If the temporary file is still there or the
                        // streaming-assets copy is missing, the entry becomes DownloadError and
                        // OnError fires. This branch has no automatic retry.
                        if (File.Exists(downloadPath) || !File.Exists(StoragePath.Instance.GetStreamingAssetsPath(new string[] { bundleInfoName })))
                        {
                            lock (_NewBundleDownloadProgressDictLock)
                            {
                                NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.DownloadError;
                            }
                            if (newBundleProgress.OnError != null)
                            {
                                newBundleProgress.OnError();
                            }
                            return;
                        }
                        lock (_NewBundleDownloadProgressDictLock)
                        {
                            NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.Complete;
                        }
                        _pbus.nbus.RemoveFromQueue(bundleInfoName, true);

                        // Records the file's name and MD5 in the nbus history.
                        _pbus.nbus.SaveToHistory(bundleInfo.FileName, bundleInfo.FileMd5, true);


                        if (lvl > 0)
                        {
                            lock (ILBDDLock)
                            {
                                if (!IsLevelBundleDownloadedDict.ContainsKey(lvl))
                                {
                                    IsLevelBundleDownloadedDict.Add(lvl, true);
                                }
                            }


                            if (this.GameController.UserDataService.UserStatLogger.CurrentBundleLevel < lvl)
                            {
                                this.GameController.UserDataService.UserStatLogger.CurrentBundleLevel = lvl;
                            }
                        }
                        
                        if (newBundleProgress.OnComplete != null)
                        {
                            newBundleProgress.OnComplete();
                        }
                    }
                    else
                    {
                        Debug.Log("not success!!");
                        if (newBundleProgress.OnError != null)
                        {
                            newBundleProgress.OnError();
                        }
                    }


                });
            }
            else
            {
                string DownloadPath = StoragePath.Instance.TemporaryPath + "/" + _pbus.nbus.VersionHash + "/" + bundleInfoName;
                // Archives download to the same temporary folder, and nbus extracts them into the
                // streaming-assets root.
                fd = _pbus.nbus.DownloadAndExtractFiles(baseUrl + bundleInfoName, DownloadPath, StoragePath.Instance.StreamingAssetsPath, success =>
                    {
                        if (success)
                        {
                            lock (_NewBundleDownloadProgressDictLock)
                            {
                                NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.Complete;
                            }
                            _pbus.nbus.RemoveFromQueue(bundleInfoName, true);

                            // Every file row in the archive is recorded in the history, and the
                            // history is then saved once.
                            var bis = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleInfoName);
                            for (int i = 0; i < bis.Count; i++)
                            {
                                var _bi = bis[i];
                                _pbus.nbus.SaveToHistory(_bi.FileName, _bi.FileMd5, false);
                            }

                            _pbus.nbus.SaveHistory();
	                        
                           
                            if (lvl > 0)
                            {
                                lock (ILBDDLock)
                                {
                                    if (!IsLevelBundleDownloadedDict.ContainsKey(lvl))
                                    {
                                        IsLevelBundleDownloadedDict.Add(lvl, true);
                                    }
                                }

			                
                                if (this.GameController.UserDataService.UserStatLogger.CurrentBundleLevel < lvl)
                                {
                                    this.GameController.UserDataService.UserStatLogger.CurrentBundleLevel = lvl;
                                }
                            }

                            if (newBundleProgress.OnComplete != null)
                            {
                                newBundleProgress.OnComplete();
                            }
                        }
                        else
                        {
                            // Runs on failure. It marks the entry DownloadError, then either gives
                            // up with OnError or increments RetryCount, removes the entry so the
                            // name can be claimed again, and calls this method. Starting from 0,
                            // the fifth failure reports the error. The counter lives on the
                            // progress object, so files sharing one progress share the retry
                            // budget.
                            lock (_NewBundleDownloadProgressDictLock)
                            {
                                NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.DownloadError;
                            
                                // The recursive call below takes the same lock again on this
                                // thread, which C# lock statements allow.
                                if (newBundleProgress.RetryCount > 3)
                                {
                                    if(newBundleProgress.OnError!=null)
                                        newBundleProgress.OnError();
                                }
                                else
                                {
                                    UnityEngine.Debug.Log(newBundleProgress.RetryCount);
                                    //retry
                                    newBundleProgress.RetryCount++;
                                    NewBundleDownloadProgressDict.Remove(bundleInfoName);
                                    EvdaFenCrashReporter.Instance.LogBreadCrumbs("Download fail , call DownloadBundle , tag:" + bundleInfoName);
                                    this._DownloadBundleByBundleFileInfo(bundleInfoName, lvl, newBundleProgress);
                                    Debug.Log("retry download");
                                }
                            }
                        }


                    });
            }
            // A null downloader means nbus did not start a transfer, and this is reported through
            // OnError.
            if (fd == null)
            {
                if (newBundleProgress != null && newBundleProgress.OnError != null)
                {
                    newBundleProgress.OnError();
                }
                return;
            }
            // Errors raised by the downloader mark the entry DownloadError, so a later request can
            // claim the name again. OnError is called, but nothing retries here.
            fd.OnError += (theObj, ex) =>
            {
                UnityEngine.Debug.Log("downloader error trigger");
                UnityEngine.Debug.LogError(ex.Message);
                lock (_NewBundleDownloadProgressDictLock)
                {
                    NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.DownloadError;
                }
                if (newBundleProgress != null && newBundleProgress.OnError != null)
                {
                    newBundleProgress.OnError();
                }
            };
            // Progress above 0 means Downloading, otherwise Queued. These states feed
            // GetDownloadFilesStatus and GetDownloadProgress.
            fd.OnProgressChanged += (theObj) =>
            {
                lock (_NewBundleDownloadProgressDictLock)
                {
                    NewBundleDownloadProgressDict[bundleInfoName].progress = theObj.Progress;
			        if (theObj.Progress > 0)
                    {
                        NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.Downloading;
                    }
                    else
                    {
                        NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.Queued;
                    }
                }

            };
        }

        /// <summary>
        /// Requests the tag level-N. On the new service, _DownloadBundleByTag skips it if nbus
        /// already has it. On the old service, an STP work item skips cached levels and tags
        /// unknown to AllBundleTags, starts a download if the tag is not ready, or otherwise just
        /// caches the level.
        /// </summary>
        private void _downloadLevelBundle(int lvl)
        {
            if (UseNewBundleUpdateService)
            {
                
                var tag = string.Format("level-{0}", lvl);
                this._DownloadBundleByTag(tag, new NewBundleProgress(), lvl,false,true);
            }
            else
            {
                STP.QueueWorkItem(() =>
                {
                    lock (ILBDDLock)
                    {
                        if (IsLevelBundleDownloadedDict.ContainsKey(lvl))
                        {
                            return;
                        }
                    }
                    var tag = string.Format("level-{0}", lvl);

                    if (!AllBundleTags.Contains(tag))
                    {
                        return;
                    }

                    if (!IsBundleExist(tag))
                    {
                        StartDownloadBundle(tag);

                        // Errors are logged, forwarded to the assignable error hook and retried
                        // through RetryDownloadBundle. On completion, a main-thread step raises
                        // CurrentBundleLevel and caches the level.
                        _pbus.GetBundleDownloadProgress(new string[] { tag }).OnError += OnBundleError;
                        _pbus.GetBundleDownloadProgress(new string[] { tag }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { tag }).OnError += RetryDownloadBundle;
                        _pbus.GetBundleDownloadProgress(new string[] { tag }).OnComplete += (progress) =>
                        {
                            if (progress.State == ProgressState.Complete && progress.State == ProgressState.Complete)
                            {
                                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                {

                                    if (this.GameController.UserDataService.UserStatLogger.CurrentBundleLevel < lvl)
                                    {
                                        this.GameController.UserDataService.UserStatLogger.CurrentBundleLevel = lvl;
                                    }
                                    lock (ILBDDLock)
                                    {
                                        if (!IsLevelBundleDownloadedDict.ContainsKey(lvl))
                                        {
                                            IsLevelBundleDownloadedDict.Add(lvl, true);
                                        }
                                    }
                                });
                            }
                        };
                        // Adds the tag to the user's DownloadingBundles and tracks its progress in
                        // ProgressList.
                        _recordDownloadBundle(tag);
                    }
                    else
                    {
                        lock (ILBDDLock)
                        {
                            if (!IsLevelBundleDownloadedDict.ContainsKey(lvl))
                            {
                                IsLevelBundleDownloadedDict.Add(lvl, true);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Queues on STP. For every contest in the future list, each of the three contest tags that
        /// AllBundleTags knows and IsBundleExist reports missing is started, given the error and
        /// retry hooks, and recorded.
        /// </summary>
        private void _downloadAllFurtureContests()
        {
            STP.QueueWorkItem(() =>
            {
                var ContestList = GameController.ContestService.GetAllFurtureContestsList();
                foreach (var contest in ContestList)
                {
                    var bundleName = string.Format(ContestBgTag, contest.ContestId);
                    if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                    {
                        StartDownloadBundle(bundleName);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;

                        _recordDownloadBundle(bundleName);
                    }

                    bundleName = string.Format(ContestAssetTag, contest.ContestId);
                    if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                    {
                        StartDownloadBundle(bundleName);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;

                        _recordDownloadBundle(bundleName);
                    }

                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                    {
                        StartDownloadBundle(bundleName);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;
						
                        _recordDownloadBundle(bundleName);
                    }
                }
            });
        }

        /// <summary>
        /// Passes through to _downloadContest, so the current service flag picks the path.
        /// </summary>
        public void CheatDownloadContest(int contestId)
        {
            _downloadContest(contestId);
        }

        /// <summary>
        /// New service: each of the three contest tags that nbus lacks goes to _DownloadBundleByTag
        /// with the downloaded check off, since it was just done here. Old service: the same three
        /// tags, on STP, gated by AllBundleTags and IsBundleExist.
        /// </summary>
        private void _downloadContest(int contestId)
        {
            if (UseNewBundleUpdateService)
            {
                var bundleName = string.Format(ContestBgTag, contestId);
                if (!_pbus.nbus.IsBundleDownloadedByTag(bundleName))
                {
                    _DownloadBundleByTag(bundleName, new NewBundleProgress(),0, false,false);
                }

                bundleName = string.Format(ContestAssetTag, contestId);
                if (!_pbus.nbus.IsBundleDownloadedByTag(bundleName))
                {
                    _DownloadBundleByTag(bundleName, new NewBundleProgress(), 0, false, false);
                }

                bundleName = string.Format(ContestAssetThumbnailTag, contestId);
                if (!_pbus.nbus.IsBundleDownloadedByTag(bundleName))
                {
                    _DownloadBundleByTag(bundleName, new NewBundleProgress(), 0, false, false);
                }
                return;
            }
            STP.QueueWorkItem(() =>
            {
                var bundleName = string.Format(ContestBgTag, contestId);
                if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                {
                    StartDownloadBundle(bundleName);
                    _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;

                    _recordDownloadBundle(bundleName);
                }

                bundleName = string.Format(ContestAssetTag, contestId);
                if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                {
                    StartDownloadBundle(bundleName);
                    _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;

                    _recordDownloadBundle(bundleName);
                }

                bundleName = string.Format(ContestAssetThumbnailTag, contestId);
                if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                {
                    StartDownloadBundle(bundleName);
                    _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;

                    _recordDownloadBundle(bundleName);
                }
            });
        }

        /// <summary>
        /// Requests every contest returned by GetEnterList(-1) through _downloadContest, which
        /// picks the path separately for each contest.
        /// </summary>
        private void _downloadEnterableContests()
        {
            List<SellaZo.Models.DB.Contest> ContestList = GameController.ContestService.GetEnterList(-1);
		
            for(int i = 0;i < ContestList.Count; i++) 
            {
                SellaZo.Models.DB.Contest Contest = ContestList[i];
                _downloadContest(Contest.ContestId);
            }
        }

        private void _downloadVotableContests(int downloadLimit = 2)
        {
            // does not download more after certain amount of contest. It is mainly due to size concern.
            if (EvdaFen.Net.HttpRequest.CurrentLoadLocation == EvdaFen.Net.HttpRequest.LoadLocation.EvdaFenACP)
                downloadLimit = 10;

            // New path: runs synchronously on the caller's thread, with no pool.
            if (UseNewBundleUpdateService)
            {
                var votableContestList = GameController.ContestService.GetVoteList().OrderBy(x => x.AverageVotedCount).ToList();
                int downloadCount = 0;
                // The new path counts every contest it visits, needed or not. With a limit of 2,
                // only the two least-voted contests are requested.
                for (int i = 0; i < votableContestList.Count; i++)
                {
                    var contest = votableContestList[i];
                    _downloadContest(contest.ContestId);
                    downloadCount++;
                    if (downloadLimit > 0 && downloadCount >= downloadLimit)
                        break;
                }
                return;
            }

            STP.QueueWorkItem(() =>
            {
                var votableContestList = GameController.ContestService.GetVoteList().OrderBy(x => x.AverageVotedCount).ToList();
                int downloadCount = 0;
                for (int i = 0; i < votableContestList.Count; i++)
                {
                    var contest = votableContestList[i];

                    // The old path counts only contests that needed at least one tag, so contests
                    // already present do not use up the limit.
                    bool CanResumeDownlod = false;

                    var bundleName = string.Format(ContestBgTag, contest.ContestId);
                    if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                    {
                        StartDownloadBundle(bundleName);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;

                        _recordDownloadBundle(bundleName);
                        CanResumeDownlod = true;
                    }
                    bundleName = string.Format(ContestAssetTag, contest.ContestId);
                    if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                    {
                        StartDownloadBundle(bundleName);
						_pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;

                        _recordDownloadBundle(bundleName);
                        CanResumeDownlod = true;
                    }
                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                    {
                        StartDownloadBundle(bundleName);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;
                        _recordDownloadBundle(bundleName);
                        CanResumeDownlod = true;
                    }

                    if (CanResumeDownlod)
                    {
                        downloadCount++;
                    }

                    if (downloadLimit > 0 && downloadCount >= downloadLimit)
                        break;
                }
            });

        }
        /// <summary>
        /// This function is used to download all the votable contest item logo directly, as used by the Debug Download Contest button
        /// </summary>
        public void DownloadAllVotableContests()
        {
            // 500 acts as a high cap outside ACP. On the ACP location, _downloadVotableContests
            // still replaces it with 10.
            _downloadVotableContests(500);
        }


        /// <summary>
        /// This function is used to download all the enterable contest item logo directly, as used by the Debug Download Contest button
        /// </summary>
        public void DownloadAllEnterableContests()
        {
            _downloadEnterableContests();
        }

        public void DownloadAllFurtureContests()
        {
            _downloadAllFurtureContests();
        }

        /// <summary>
        /// 1000 caps the scan at that many finished contests that needed a download.
        /// </summary>
        public void DownloadAllFinishedContestItems()
        {
            _downloadFinishedContestAssets(1000);
        }

        /// <summary>
        /// Always uses the old STP path. The complete, error and retry hooks are attached before
        /// StartDownloadBundle, and each tag is recorded afterwards.
        /// </summary>
        public void DownloadContestItem(int contestId)
        {
            STP.QueueWorkItem(() =>
          {
              //Background
              var bundle = string.Format(ContestBgTag, contestId);
              if (AllBundleTags.Contains(bundle) && !IsBundleExist(bundle))
              {
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnComplete += OnDownloadBundleCompleteCallback;
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += OnDownloadBundleErrorCallback;
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += RetryDownloadBundle;

                  StartDownloadBundle(bundle);

                  _recordDownloadBundle(bundle);
              }

              //Assets
              bundle = string.Format(ContestAssetTag, contestId);
              if (AllBundleTags.Contains(bundle) && !IsBundleExist(bundle))
              {
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnComplete += OnDownloadBundleCompleteCallback;
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += OnDownloadBundleErrorCallback;
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += RetryDownloadBundle;

                  StartDownloadBundle(bundle);

                  _recordDownloadBundle(bundle);
              }

              //Thumbnail
              bundle = string.Format(ContestAssetThumbnailTag, contestId);
              if (AllBundleTags.Contains(bundle) && !IsBundleExist(bundle))
              {
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnComplete += OnDownloadBundleCompleteCallback;
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += OnDownloadBundleErrorCallback;
                  _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += RetryDownloadBundle;

                  StartDownloadBundle(bundle);

                  _recordDownloadBundle(bundle);
              }
          });

        }

        /// <summary>
        /// Calls DownloadContestItem for every contest from GetCheatAllContestList. Each call
        /// queues its own work item.
        /// </summary>
        public void DownloadAllContestItems()
        {
            var allContests = GameController.ContestService.GetCheatAllContestList();
            for (int i = 0; i < allContests.Count; i++)
            {
                var contest = allContests[i];
                DownloadContestItem(contest.ContestId);
            }
        }

        /// <summary>
        /// Walks finished contests in order, counting a contest when it queued anything and
        /// stopping at downloadLimit. The new path queues a tag when nbus lacks it or the reward
        /// item's files are missing. The old path queues only when the tag is known and the reward
        /// item's files are missing.
        /// </summary>
        private void _downloadFinishedContestAssets(int downloadLimit = 20)
        {
            // Copied into a new list, so later changes to the service's list do not affect this
            // scan or the queued work item.
            var allContests = new List<SellaZo.Models.DB.Contest>(GameController.ContestService.AllFinishContestList);
            int downloadCount = 0;
            if (UseNewBundleUpdateService)
            {
                for (int i = 0; i < allContests.Count; i++)
                {
                    var contest = allContests[i];
                    var CanResumeDownlod = false;
                    //download Assets
                    var bundleName = string.Format(ContestAssetTag, contest.ContestId);
                    var rewardItemId = contest.RewardGreatValue;
                    var item = GameController.UserDataService.GetItem(rewardItemId);
                    var Equipable = IsItemExist(item);

                    if (!_pbus.nbus.IsBundleDownloadedByTag(bundleName) || !Equipable)
                    {
                        _DownloadBundleByTag(bundleName, new NewBundleProgress(),0, false, false);
                        CanResumeDownlod = true;
                    }
                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    if (!_pbus.nbus.IsBundleDownloadedByTag(bundleName) || !Equipable)
                    {
                        _DownloadBundleByTag(bundleName, new NewBundleProgress(),0, false, false);
                        CanResumeDownlod = true;
                    }


                    if (CanResumeDownlod)
                    {
                        downloadCount++;
                    }

                    // The limit check runs after each contest, so with a limit of 0 the first
                    // contest is still processed.
                    if (downloadCount >= downloadLimit)
                        break;
                }
                return;
            }
            STP.QueueWorkItem(() =>
            {
                
                for (int i = 0; i < allContests.Count; i++)
                {
                    var contest = allContests[i];
                    bool CanResumeDownlod = false;
                    //download Assets
                    var bundle = string.Format(ContestAssetTag, contest.ContestId);
                    var rewardItemId = contest.RewardGreatValue;
                    var item = GameController.UserDataService.GetItem(rewardItemId);
                    var Equipable = IsItemExist(item);

                    if (AllBundleTags.Contains(bundle)
                             && !Equipable
                    )
                    {
                        StartDownloadBundle(bundle);
                        _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += RetryDownloadBundle;
                        _recordDownloadBundle(bundle);
                        CanResumeDownlod = true;
                    }
                    bundle = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    if (AllBundleTags.Contains(bundle)
                             && !Equipable
                    )
                    {
                        StartDownloadBundle(bundle);
                        _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundle }).OnError += RetryDownloadBundle;
                        _recordDownloadBundle(bundle);
                        CanResumeDownlod = true;
                    }

                    if (CanResumeDownlod)
                    {
                        downloadCount++;
                    }

                    if (downloadCount >= downloadLimit)
                        break;
                }
            });

        }

        /// <summary>
        /// Only logs.
        /// </summary>
        public void DownloadComplete(IStateAndProgress progress)
        {
            Debug.Log("download complete");
        }

        /// <summary>
        /// Unlocked finished contests are those the user joined or whose reward item is unlocked.
        /// The new path requests their texture and thumbnail tags with the downloaded check on. The
        /// old path, on STP, requests only known tags whose reward item files are missing.
        /// </summary>
        private void _downloadJoinedFinishContestAssets()
        {
            var allFinishedContests = new List<SellaZo.Models.DB.Contest>(GameController.ContestService.AllFinishContestList);
            if (UseNewBundleUpdateService)
            {
                var joinedFinishContests = GameController.ContestService.JoinedFinishContest;
                var unlockedFinishContests = new List<SellaZo.Models.DB.Contest>();
                for (int i = 0; i < allFinishedContests.Count; i++)
                {
                    var contest = allFinishedContests[i];
                    var joinedContest = joinedFinishContests.Where(x => x.ContestId == contest.ContestId).FirstOrDefault();
                    if (joinedContest != null)
                    {
                        unlockedFinishContests.Add(joinedContest);
                    }
                    else
                    {
                        var rewardItemId = contest.RewardGreatValue;
                        if (GameController.UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), rewardItemId))
                        {
                            unlockedFinishContests.Add(contest);
                        }
                    }
                }
                for (int i = 0; i < unlockedFinishContests.Count; i++)
                {
                    var contest = unlockedFinishContests[i];
                    var rewardItemId = contest.RewardGreatValue;
                    var item = GameController.UserDataService.GetItem(rewardItemId);
                    var Equipable = IsItemExist(item);
                    var bundleName = string.Format(ContestAssetTag, contest.ContestId);
                    _DownloadBundleByTag(bundleName, new NewBundleProgress(), 0, false, true);
                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    _DownloadBundleByTag(bundleName, new NewBundleProgress(), 0, false, true);
                }
                return;
            }
            STP.QueueWorkItem(() =>
            {
                var joinedFinishContests = GameController.ContestService.JoinedFinishContest;
                var unlockedFinishContests = new List<SellaZo.Models.DB.Contest>();
                for (int i = 0; i < allFinishedContests.Count;i++)
                {
                    var contest = allFinishedContests[i];
                    var joinedContest = joinedFinishContests.Where(x => x.ContestId == contest.ContestId).FirstOrDefault();
                    if (joinedContest != null)
                    {
                        unlockedFinishContests.Add(joinedContest);
                    }
                    else
                    {
                        var rewardItemId = contest.RewardGreatValue;
                        if (GameController.UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), rewardItemId))
                        {
                            unlockedFinishContests.Add(contest);
                        }
                    }
                }

                for (int i = 0; i < unlockedFinishContests.Count; i++)
                {
                    var contest = unlockedFinishContests[i];
                    var rewardItemId = contest.RewardGreatValue;
                    var item = GameController.UserDataService.GetItem(rewardItemId);
                    var Equipable = IsItemExist(item);
                    var bundleName = string.Format(ContestAssetTag, contest.ContestId);

                    if (AllBundleTags.Contains(bundleName)
                        && !Equipable
                    )
                    {
                        StartDownloadBundle(bundleName);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;
                        _recordDownloadBundle(bundleName);
                    }

                    bundleName = string.Format(ContestAssetThumbnailTag, contest.ContestId);
                    if (AllBundleTags.Contains(bundleName)
                           && !Equipable
                    )
                    {
                        StartDownloadBundle(bundleName);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleName }).OnError += RetryDownloadBundle;
                        _recordDownloadBundle(bundleName);
                    }
                }
            });
        }

        /// <summary>
        /// Old-path progress objects shown in the overall progress. _recordDownloadBundle adds and
        /// removes entries, CheckAndDownloadBundles_Threaded adds its recovery progress, and
        /// GetDownloadProgress averages over the list.
        /// </summary>
        public List<EvdaFen.WebService.BundleDownloadProgress> ProgressList = new List<EvdaFen.WebService.BundleDownloadProgress>();
        #endregion

        /// <summary>
        /// Adds the tag once to the user's DownloadingBundles and writes the list back. The write
        /// happens even when the list was null.
        /// </summary>
        private void _recordDownloadBundle(string tag)
        {
            var downloadingBundles = this.GameController.UserDataService.UserStatLogger.DownloadingBundles;
            if (downloadingBundles != null)
            {
                if (!downloadingBundles.Contains(tag))
                {
                    downloadingBundles.Add(tag);
                }
            }
			
            this.GameController.UserDataService.UserStatLogger.DownloadingBundles = downloadingBundles;
            // Start adds the tag's progress to ProgressList and completion removes it, unless the
            // reported state is Error. Each call subscribes again, so repeated records add
            // duplicate handlers.
            _pbus.GetBundleDownloadProgress(new string[] { tag }).OnStart += (progress) =>
                {
                    if (progress.State != ProgressState.Error)
                    {
                        ProgressList.Add(_pbus.GetBundleDownloadProgress(new string[] { tag }));
                    }
                };
            _pbus.GetBundleDownloadProgress(new string[] { tag }).OnComplete += (progress) =>
                {
                    if (progress.State != ProgressState.Error)
                    {
                        ProgressList.Remove(_pbus.GetBundleDownloadProgress(new string[] { tag }));
                    }
                };
        }

        #region old functions

        /// <summary>
        /// Returns one more than the highest cached level, with 3 as the floor, so the answer is at
        /// least 4. For example, cached levels 4, 5 and 7 give 8, even though 6 is absent.
        /// </summary>
        public int GetLowestNotDownloadedLevelBundle()
        {
            List<int> keys = null;
            lock (ILBDDLock)
            {
                keys = IsLevelBundleDownloadedDict.Keys.ToList();
            }
            int currentHighest = 3;
            for (int i = 0; i < keys.Count; i++)
            {
                int key = keys[i];
                if (key > currentHighest)
                {
                    currentHighest = key;
                }
            }

            return currentHighest + 1;
        }

        /// <summary>
        /// Positive-only cache for the new-service branch of IsLevelBundleDownloaded.
        /// </summary>
        private List<int> _LevelBundleDownloaded = new List<int>();
        /// <summary>
        /// New service: asks nbus about level-N and caches true answers. Old service: levels below
        /// 4 always count as present, and higher levels depend on IsLevelBundleDownloadedDict.
        /// </summary>
        public bool IsLevelBundleDownloaded(int level)
        {
            if(UseNewBundleUpdateService)
            {
                if(_LevelBundleDownloaded.Contains(level))
                {
                    return true;
                }

                var tag = string.Format("level-{0}", level);
                var result = _pbus.nbus.IsBundleDownloadedByTag(tag);
                if(result)
                {
                    _LevelBundleDownloaded.Add(level);
                }
                return result;
            }
            if (level < 4)
            {
                return true;
            }
            else
            {
                lock (ILBDDLock)
                {
                    if (IsLevelBundleDownloadedDict.ContainsKey(level))
                    {
                        return true;
                    }
                    return false;
                }
                
            }
        }

        /// <summary>
        /// A null or empty name returns false. Otherwise nbus decides from its bundle info, so Init
        /// must have run.
        /// </summary>
        public bool IsFileDownloaded(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            
            return _pbus.nbus.IsBundleDownloadedByBundleInfo(fileName);
        }
        /// <summary>
        /// Item, furniture and boutique checks all reduce to whether the level bundle for that
        /// level is present.
        /// </summary>
        public bool IsItemDownloaded(int level)
        {
            return IsLevelBundleDownloaded(level);
        }

        public bool IsFurnitureDownloaded(int level)
        {
            return IsLevelBundleDownloaded(level);
        }

        public bool IsBoutiqueDownloaded(int level)
        {
            return IsLevelBundleDownloaded(level);
        }

        /// <summary>
        /// Assignable hooks that are null by default. Subscribing a null delegate with += adds
        /// nothing, so unset hooks are harmless.
        /// </summary>
        public Action<IStateAndProgress> OnDownloadBundleCompleteCallback { get; set; }
        public Action<IStateAndProgress> OnDownloadBundleErrorCallback { get; set; }
        public Action<IStateAndProgress> OnRecoveryDownloadBundleErrorCallback { get; set; }

        /// <summary>
        /// Only an Error state triggers a retry, which reactivates background download on _pbus.
        /// RetryCount is shared by every tag for the object's lifetime, so after 20 retries in
        /// total nothing more is retried.
        /// </summary>
        public void RetryDownloadBundle(IStateAndProgress progress)
        {
            if (progress.State == ProgressState.Error && RetryCount < 20)
            {
                _pbus.ActivateBackgroundDownload();
                RetryCount++;
            }
        }

        public int RetryCount = 0;

        /// <summary>
        /// Walks levels from 4 upward and returns the last one present before the first gap, capped
        /// at 70. It returns 3 when level 4 is missing. For example, levels 4 and 5 present with 6
        /// missing gives 5.
        /// </summary>
        public int CurrentBundleLevel()
        {
		    var lastLevel = 3;
            for (int i = lastLevel +1; i <= 70; i++)
		    {
                if (IsLevelBundleDownloaded(i))
                {
				    lastLevel = i;
                }
                else
                {
				    break;
                }
            }
            return lastLevel;
        }

        /// <summary>
        /// Below user level 4 nothing is requested. Otherwise enterable contests, voted contests
        /// (limit 2, or 10 on ACP), joined finished contests and up to 20 finished contests are
        /// requested, in that order.
        /// </summary>
        public void EnterGameDownloadContests(int userLevel)
        {
            if (userLevel >=4)
            {
                _downloadEnterableContests();
                _downloadVotableContests();
                _downloadJoinedFinishContestAssets();
                _downloadFinishedContestAssets();
            }
        }
        #endregion
        #region Recovery Mode

        /// <summary>
        /// Collects tags for missing files the profile needs: solvavo items being worn, face and
        /// body animations unless empty or none, and an optional background. If any are found, one
        /// old-path download starts and its progress is given to the dialog character. The returned
        /// count can include repeated tags, so 0 means everything is present.
        /// </summary>
        public int CheckUserProfileAssetDownload(DialogCharacter dialogCharacter, UserProfile userProfile, string backgroundPath = "")
        {
            List<string> tagStrings = new List<string>();
            List<string> Items = userProfile.wearing_list;
            for (int i = 0; i < Items.Count; i++)
            {
                string item = Items[i];
                // int.Parse throws on a non-numeric wearing entry, and nothing here catches it.
                Item itemRecord = this.GameController.UserDataService.GetItem(int.Parse(item));
                if (itemRecord.AssetType == "solvavo")
                {
                    string solvavoFileName = string.Empty;
                    solvavoFileName = itemRecord.MaterialColorHdPvretc1PackageFileName;
                    // Only the file-name part of the path is checked against _pbus.
                    solvavoFileName = Path.GetFileName(solvavoFileName);
                    if (_pbus.HaveFile(solvavoFileName))
                    {
                        continue;
                    }
                    tagStrings.AddRange(_pbus.GetTags(solvavoFileName));
                }
            }
		
            if (!string.IsNullOrEmpty(userProfile.face_animation_asset_path) && !string.Equals(userProfile.face_animation_asset_path, "none"))
            {
                var solvavoFaceAnimationFileName = Path.GetFileName(userProfile.face_animation_asset_path);
                if (!_pbus.HaveFile(solvavoFaceAnimationFileName))
                {
                    tagStrings.AddRange(_pbus.GetTags(solvavoFaceAnimationFileName));
                }
            }
            if (!string.IsNullOrEmpty(userProfile.body_animation_asset_path) && !string.Equals(userProfile.body_animation_asset_path, "none"))
            {
                var solvavoBodyAnimationFileName = Path.GetFileName(userProfile.body_animation_asset_path);
                if (!_pbus.HaveFile(solvavoBodyAnimationFileName))
                {
                    tagStrings.AddRange(_pbus.GetTags(solvavoBodyAnimationFileName));
                }
            }

            if (!string.IsNullOrEmpty(backgroundPath))
            {
                var fileName = Path.GetFileName(backgroundPath);
                if (!_pbus.HaveFile(fileName))
                {
                    tagStrings.AddRange(_pbus.GetTags(fileName));
                }
            }


            if (tagStrings.Count > 0)
            {
                _pbus.DownloadBundle(tagStrings.ToArray());
                var bundleDownloadProgress = _pbus.GetBundleDownloadProgress(tagStrings.ToArray());
                dialogCharacter.BundleDownloadProgress = bundleDownloadProgress;
            }

            return tagStrings.Count;
        }

        /// <summary>
        /// Returns the distinct tags still needed, without starting any download. These cover
        /// levels 1 to targetLevel, the user's contest textures and thumbnails, and files behind
        /// unlocked items, furniture, wallpapers and poses. It logs how long the check took.
        /// </summary>
        public List<string> CheckTags(int targetLevel)
        {
            var watch = new System.Diagnostics.Stopwatch();
            watch.Reset();
            watch.Start();

            var tagList = new List<string>();
            for (int lvl = 1; lvl <= targetLevel; lvl++)
            {
                var tag = string.Format("level-{0}", lvl);

                if (AllBundleTags.Contains(tag) && !IsBundleExist(tag))
                {
                    tagList.Add(tag);
                }
            }

            if (this.GameController.ContestService != null)
            {
                foreach (var contestId in this.GameController.ContestService.UserContestDictionary.Keys)
                {
                    var bundleName = string.Format(ContestAssetTag, contestId);
                    if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                    {
                        tagList.Add(bundleName);
                    }

                    bundleName = string.Format(ContestAssetThumbnailTag, contestId);
                    if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                    {
                        tagList.Add(bundleName);
                    }
                }
            }
            else
            {
                Debug.Log("No contest data!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }


            if (this.GameController.UserDataService.UserUnlockItemDict != null)
            {
                foreach (var item in this.GameController.UserDataService.UserUnlockItemDict)
                {
                    if (item.Value.UnlockType == "item")
                    {
                        // Only the item branch is wrapped in try/catch. A failing lookup there is
                        // logged and that unlock entry is skipped.
                        try
                        {
                            var itemModel = this.GameController.UserDataService.GetItem(item.Value.UnlockId);
                            if (itemModel.AssetType == "solvavo")
                            {
                                string solvavoFileName = string.Empty;
                                solvavoFileName = itemModel.MaterialColorHdPvretc1PackageFileName;
                                solvavoFileName = Path.GetFileName(solvavoFileName);
                                if (_pbus.HaveFile(solvavoFileName))
                                {
                                    continue;
                                }
                                var _tags = _pbus.GetTags(solvavoFileName);
                                tagList.AddRange(_tags);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }


                    }
                    else if (item.Value.UnlockType == "furniture")
                    {

                        var furnitureModel = this.GameController.UserDataService.GetFurniture(item.Value.UnlockId);
                        // Furniture and wallpaper use StreamingBundleGgl directly as the file
                        // name. Poses build animation.<BodyAnimationAssetId>.solvavo.
                        var solvavoFileName = furnitureModel.StreamingBundleGgl;
                        solvavoFileName = furnitureModel.StreamingBundleGgl;
                        if (_pbus.HaveFile(solvavoFileName))
                        {
                            continue;
                        }
                        var _tags = _pbus.GetTags(solvavoFileName);
                        tagList.AddRange(_tags);

                    }
                    else if (item.Value.UnlockType == "wallpaper")
                    {
                        var wallpaperModel = this.GameController.UserDataService.GetWallpaper(item.Value.UnlockId);
                        var solvavoFileName = wallpaperModel.StreamingBundleGgl;
                        solvavoFileName = wallpaperModel.StreamingBundleGgl;
                        if (_pbus.HaveFile(solvavoFileName))
                        {
                            continue;
                        }
                        var _tags = _pbus.GetTags(solvavoFileName);
                        tagList.AddRange(_tags);

                    }
                    else if (item.Value.UnlockType == "pose")
                    {
                        var poseModel = this.GameController.UserDataService.GetPose(item.Value.UnlockId);
                        var solvavoFileName = "animation." + poseModel.BodyAnimationAssetId + ".solvavo";
                        if (_pbus.HaveFile(solvavoFileName))
                        {
                            continue;
                        }
                        var _tags = _pbus.GetTags(solvavoFileName);
                        tagList.AddRange(_tags);
                    }

                }
            }
            // Removes repeats while keeping first-seen order. Each Contains call scans the result
            // list.
            var result = new List<string>();
            foreach (var tag in tagList)
            {
                if (!result.Contains(tag))
                {
                    result.Add(tag);
                }
            }

            watch.Stop();
            Debug.Log("Check took:" + watch.ElapsedMilliseconds + ":" + targetLevel);
            
            return result;
        }
        
        /// <summary>
        /// Logs a statistics event and fills GameController from the global instance if it is
        /// unset. The threaded check then runs on a lowest-priority thread, so callback arrives
        /// later on the main thread.
        /// </summary>
        public void CheckAndDownloadBundles(int targetLevel, Action callback)
        {
            Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogEvent("OMGBUS", "{\"Event\":\"CheckAndDownloadBundles Call\"}");
            Debug.Log("Doing the prefetching!!!!!");
            if (GameController == null)
            {
                GameController = global::GameController.Instance;
            }
            
            Debug.Log ("Checking and download bundles!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");

            // Exceptions from the threaded check are logged here. After one, the callback is never
            // called.
            ThreadService.StartThread("CheckThread",
                () =>
                {
                    try
                    {
                        CheckAndDownloadBundles_Threaded(targetLevel, callback);
                    }
                    catch (System.Exception e)
                    {
                        Debug.Log("Exception happened:" + e.Message);
                        Debug.LogException(e);
                    }
                }, EvdaFen.Threading.WorkItemPriority.Lowest);
        }

        /// <summary>
        /// Decides what must be present before callback runs. New path: builds a tag-to-level map,
        /// calls back at once if it is empty, and otherwise adds look-ahead levels and downloads
        /// everything with one progress. Old path: collects missing tags and starts one combined
        /// download, or calls back at once when nothing is needed.
        /// </summary>
        public void CheckAndDownloadBundles_Threaded(int targetLevel, Action callback)
        {
            bool CompleteDLMeta = false;
            Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogEvent("OMGBUS", "{\"Event\":\"CheckAndDownloadBundles Start:"+targetLevel+"\"}");

            // The level loop below always adds level-1 through level-targetLevel. The map can
            // therefore be empty only when targetLevel is below 1 and no unlocks or contests add
            // tags.
            if (UseNewBundleUpdateService)
            {
                var tagsToDownloadWithDownloadLevl = new Dictionary<string, int>();
                string tag = string.Empty;

                //LEVEL
                for (int lvl = 1; lvl <= targetLevel; lvl++)
                {
                    tag = string.Format("level-{0}", lvl);
                    if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                    {
                        tagsToDownloadWithDownloadLevl.Add(tag, lvl);
                    }
                }

                //Items to Download.
                var BundleDownloadInfoDict = this.GameController.UserDataService.BundleDownloadInfoList;
                // Unlocked content is mapped to the level bundle it unlocks at. For example, an
                // unlocked item whose BundleDownloadInfoList row has UnlockLevel 12 adds level-12
                // with level 12.
                var customTag = @"level-{0}";
                if (this.GameController.UserDataService.UserUnlockItemDict != null)
                {
                    foreach (var item in this.GameController.UserDataService.UserUnlockItemDict)
                    {
                        if (item.Value.UnlockType == "item")
                        {
                            try
                            {
                                var itemModel = this.GameController.UserDataService.GetItem(item.Value.UnlockId);
                                if (itemModel != null && itemModel.AssetType == "solvavo")
                                {
                                    // Items match on BundleId equal to the item id and FileName
                                    // equal to the asset type. Furniture and wallpaper match on
                                    // StreamingBundleFilename, poses and expressions on
                                    // animation.<id>.solvavo, and occasions on their thumbnail
                                    // name.
                                    var bundleInfo = BundleDownloadInfoDict.Where(x => x.BundleId == itemModel.ItemId && x.FileName == itemModel.AssetType).FirstOrDefault();
                                    
                                    if (bundleInfo != null)
                                    {
                                        tag = string.Format(customTag, bundleInfo.UnlockLevel);
                                        if(!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                                        {
                                            tagsToDownloadWithDownloadLevl.Add(tag, bundleInfo.UnlockLevel);
                                        }
                                    }
                                }

                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                        else if (item.Value.UnlockType == "furniture")
                        {
                            var furnitureModel = this.GameController.UserDataService.GetFurniture(item.Value.UnlockId);

                            if (furnitureModel != null)
                            {
                                
                                var bundleInfo = BundleDownloadInfoDict.Where(x => x.FileName == furnitureModel.StreamingBundleFilename).FirstOrDefault();
                                if (bundleInfo != null)
                                {
                                    tag = string.Format(customTag, bundleInfo.UnlockLevel);
                                    if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                                    {
                                        tagsToDownloadWithDownloadLevl.Add(tag, bundleInfo.UnlockLevel);
                                    }
                                }
                            }

                        }
                        else if (item.Value.UnlockType == "wallpaper")
                        {
                            var wallpaperModel = this.GameController.UserDataService.GetWallpaper(item.Value.UnlockId);
                            if (wallpaperModel != null)
                            {
                                var bundleInfo = BundleDownloadInfoDict.Where(x => x.FileName == wallpaperModel.StreamingBundleFilename).FirstOrDefault();
                                if (bundleInfo != null)
                                {
                                    tag = string.Format(customTag, bundleInfo.UnlockLevel);
                                    if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                                    {
                                        tagsToDownloadWithDownloadLevl.Add(tag, bundleInfo.UnlockLevel);
                                    }
                                }
                            }

                        }
                        else if (item.Value.UnlockType == "pose")
                        {
                            var poseModel = this.GameController.UserDataService.GetPose(item.Value.UnlockId);
                            if(poseModel!=null)
                            {
                                var assetfn = "animation."+poseModel.BodyAnimationAssetId + ".solvavo";
                                var bundleInfo = BundleDownloadInfoDict.Where(x => x.FileName == assetfn).FirstOrDefault();
                                if (bundleInfo != null)
                                {
                                    tag = string.Format(customTag, bundleInfo.UnlockLevel);
                                    if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                                    {
                                        tagsToDownloadWithDownloadLevl.Add(tag, bundleInfo.UnlockLevel);
                                        
                                    }
                                }
                            }
                            else
                            {
                                Debug.LogError("pose is null , pose id " + item.Value.UserUnlockItemId);
                            }

                        }
                        else if (item.Value.UnlockType == "occasion")
                        {
                            var occasionsThumbnail = this.GameController.UserDataService.GetOccasionThumbnail(item.Value.UnlockId);
                            var bundleInfo = BundleDownloadInfoDict.Where(x => x.FileName == occasionsThumbnail).FirstOrDefault();
                            if (bundleInfo != null)
                            {
                                tag = string.Format(customTag, bundleInfo.UnlockLevel);
                                if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                                {
                                    tagsToDownloadWithDownloadLevl.Add(tag, bundleInfo.UnlockLevel);
                                }
                            }
                        }
                        else if (item.Value.UnlockType == "expression")
                        {
                            var expressionModel = this.GameController.UserDataService.GetExpression(item.Value.UnlockId);
                            if (expressionModel != null)
                            {
                                var assetfn = "animation." + expressionModel.FaceAnimationAssetId + ".solvavo";
                                var bundleInfo = BundleDownloadInfoDict.Where(x => x.FileName == assetfn).FirstOrDefault();
                                if (bundleInfo != null)
                                {
                                    tag = string.Format(customTag, bundleInfo.UnlockLevel);
                                    if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                                    {
                                        tagsToDownloadWithDownloadLevl.Add(tag, bundleInfo.UnlockLevel);
                                    }
                                }
                            }
                        }
                    }
                }

                //contest
                if (this.GameController.ContestService != null)
                {
                    foreach (var contestId in this.GameController.ContestService.UserContestDictionary.Keys)
                    {

                        // Every user contest adds its textures tag. The thumbnails tag is added
                        // only when nbus lacks it. Tags already downloaded are skipped later by
                        // _DownloadBundleByTag.
                        tag = string.Format(ContestAssetTag, contestId);
                        CompleteDLMeta = true;
                        if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                        {
                            tagsToDownloadWithDownloadLevl.Add(tag, 0);
                        }

                        tag = string.Format(ContestAssetThumbnailTag, contestId);
                        if (!_pbus.nbus.IsBundleDownloadedByTag(tag))
                        {
                            CompleteDLMeta = true;
                            if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                            {
                                tagsToDownloadWithDownloadLevl.Add(tag, 0);
                            }
                        }
                    }
                }
                else
                {
                    Debug.Log("No contest data!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                }
                UnityEngine.Debug.Log("TagsToDownloadWithDownloadLevl count : "+ tagsToDownloadWithDownloadLevl.Count);
                UnityEngine.Debug.Log("needDownload:"+CompleteDLMeta);
                // Empty map: the callback is posted to the main thread immediately.
                if (tagsToDownloadWithDownloadLevl.Count == 0)
                {
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                        {
                            callback();
                        });
                }
                else
                {

                    UnityEngine.Debug.LogWarning("Not calling!!! TagsToDownloadWithDownloadLevl:"+tagsToDownloadWithDownloadLevl.Count);
                    CompleteDLMeta=true;
                    // Adds look-ahead levels from targetLevel through UserLevel +
                    // BundleDownloadLevel, skipping any already in the map. Their level numbers
                    // drive the level cache when they finish.
                    for (int lvl = targetLevel; lvl <= this.GameController.UserDataService.UserData.UserLevel + GameController.Instance.BundleDownloadLevel; lvl++)
                    {
                        tag = string.Format("level-{0}", lvl);
                        if (!tagsToDownloadWithDownloadLevl.ContainsKey(tag))
                        {
                            tagsToDownloadWithDownloadLevl.Add(tag, lvl);
                        }
                    }
                    var nbp = new NewBundleProgress();
                    // _DownloadBundleByTags can report completion several times. ExcutedCallback
                    // lets only the first one post the callback.
                    nbp.OnComplete += () =>
                        {
                            if (!nbp.ExcutedCallback)
                            {
                                nbp.ExcutedCallback = true;
                                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                    {
                                        UnityEngine.Debug.Log("recovery mode callback");
                                        callback();
                                    });
							
                            }
                        };
                    nbp.OnError += () =>
                        {
                            UnityEngine.Debug.LogError("error!!!");
                        };
                    // Errors are logged and sent to OnBundleDownloadError, which shows an alert
                    // only when offline. The callback is not called on error.
                    nbp.OnError += OnBundleDownloadError;
                _DownloadBundleByTags(tagsToDownloadWithDownloadLevl,nbp);
                }

                
                Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogEvent("OMGBUS", "{\"Event\":\"CheckAndDownloadBundles Done(New)\"}");
               
                return;

            }
            else
            {
            
                // The old path works with the tag names that AllBundleTags knows, asking _pbus
                // about readiness by tag.
                var tagList = new List<string>();

                //LEVEL
                for (int lvl = 1; lvl <= targetLevel; lvl++)
                {
                    var tag = string.Format("level-{0}", lvl);
                    // Only the level and contest checks set CompleteDLMeta. Tags collected from
                    // unlocked content are downloaded only when one of those checks also found
                    // something missing.
                    if (AllBundleTags.Contains(tag) && !IsBundleExist(tag))
                    {
                        CompleteDLMeta = true;
                        tagList.Add(tag);
                    }
                }


                if (this.GameController.ContestService != null)
                {
                    foreach (var contestId in this.GameController.ContestService.UserContestDictionary.Keys)
                    {
                        var bundleName = string.Format(ContestAssetTag, contestId);
                        if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                        {
                            CompleteDLMeta = true;
                            tagList.Add(bundleName);
                        }

                        bundleName = string.Format(ContestAssetThumbnailTag, contestId);
                        if (AllBundleTags.Contains(bundleName) && !IsBundleExist(bundleName))
                        {
                            CompleteDLMeta = true;
                            tagList.Add(bundleName);
                        }
                    }
                }
                else
                {
                    Debug.Log("No contest data!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                }

                // Same unlock walk as in CheckTags, restricted to items, furniture, wallpapers and
                // poses, with null models skipped.
                if (this.GameController.UserDataService.UserUnlockItemDict != null)
                {
                    foreach (var item in this.GameController.UserDataService.UserUnlockItemDict)
                    {
                        if (item.Value.UnlockType == "item")
                        {
                            try
                            {
                                var itemModel = this.GameController.UserDataService.GetItem(item.Value.UnlockId);
                                if (itemModel != null && itemModel.AssetType == "solvavo")
                                {
                                    string solvavoFileName = string.Empty;
                                    solvavoFileName = itemModel.MaterialColorHdPvretc1PackageFileName;
                                    solvavoFileName = Path.GetFileName(solvavoFileName);
                                    if (_pbus.HaveFile(solvavoFileName))
                                    {
                                        continue;
                                    }
                                    var _tags = _pbus.GetTags(solvavoFileName);
                                    tagList.AddRange(_tags);
                                }

                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }


                        }
                        else if (item.Value.UnlockType == "furniture")
                        {

                            var furnitureModel = this.GameController.UserDataService.GetFurniture(item.Value.UnlockId);
                            if (furnitureModel != null)
                            {


                                var solvavoFileName = furnitureModel.StreamingBundleGgl;
                                solvavoFileName = furnitureModel.StreamingBundleGgl;
                                if (_pbus.HaveFile(solvavoFileName))
                                {

                                }
                                else
                                {
                                    var _tags = _pbus.GetTags(solvavoFileName);
                                    tagList.AddRange(_tags);
                                }

                            }

                        }
                        else if (item.Value.UnlockType == "wallpaper")
                        {
                            var wallpaperModel = this.GameController.UserDataService.GetWallpaper(item.Value.UnlockId);
                            if (wallpaperModel != null)
                            {
                                var solvavoFileName = wallpaperModel.StreamingBundleGgl;
                                solvavoFileName = wallpaperModel.StreamingBundleGgl;
                                if (_pbus.HaveFile(solvavoFileName))
                                {

                                }
                                else
                                {
                                    var _tags = _pbus.GetTags(solvavoFileName);
                                    tagList.AddRange(_tags);
                                }
                            }

                        }
                        else if (item.Value.UnlockType == "pose")
                        {
                            var poseModel = this.GameController.UserDataService.GetPose(item.Value.UnlockId);
                            if (poseModel != null)
                            {
                                var solvavoFileName = "animation." + poseModel.BodyAnimationAssetId + ".solvavo";
                                if (_pbus.HaveFile(solvavoFileName))
                                {

                                }
                                else
                                {
                                    var _tags = _pbus.GetTags(solvavoFileName);
                                    tagList.AddRange(_tags);
                                }
                            }
                            else
                            {
                                Debug.LogError("pose is null , pose id " + item.Value.UserUnlockItemId);
                            }

                        }

                    }
                }
                // Combined download: repeats are removed, one progress covers all the tags, and
                // its completion posts the callback to the main thread.
                if (CompleteDLMeta)
                {
                    UnityEngine.Debug.LogError("Not calling!!! TagsToDownload:" + tagList.Count);
                    var filteredTagList = new List<string>();
                    foreach (var tag in tagList)
                    {
                        if (!filteredTagList.Contains(tag))
                        {
                            filteredTagList.Add(tag);
                        }
                    }
                    UnityEngine.Debug.Log("Filtered:" + filteredTagList.Count);
                    // An empty list is only recorded as a crash-reporter breadcrumb; the download
                    // call still happens.
                    if (filteredTagList.Count == 0)
                    {
                        EvdaFenCrashReporter.Instance.LogBreadCrumbs("why need download but tag list count is 0");
                    }
                    // Added to ProgressList so GetDownloadProgress includes the recovery download
                    // in its average.
                    var tagProgress = _pbus.GetBundleDownloadProgress(filteredTagList.ToArray());
                    ProgressList.Add(tagProgress);
                    tagProgress.OnComplete += (progress) =>
                        {
                            EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                {
                                    callback();
                                });
                
                        };

                    // Errors go to the assignable recovery hook. Nothing here retries, so the
                    // callback depends on a later completion.
                    tagProgress.OnError += OnRecoveryDownloadBundleErrorCallback;

                    _pbus.DownloadBundle(filteredTagList.ToArray());
                    // Background download is activated after the request is queued. Look-ahead
                    // level bundles from targetLevel upward are requested next.
                    StartBackgroundDownload();
                    
                    BackupRestoreProgress = tagProgress;
                    DownloadLevelBundleLevelUp(targetLevel);
                    UnityEngine.Debug.Log("check and download bundles threaded complete");
                }
                else
                {
                    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                        {
                            callback();
                        });
                }
                Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogEvent("OMGBUS", "{\"Event\":\"CheckAndDownloadBundles Done(Old)\"}");
            }
        }

        /// <summary>
        /// Reports complete/total over the new-path dictionary, for example 3/8. Entries are
        /// removed only before a retry, so the totals build up across requests.
        /// </summary>
        public string GetDownloadFilesStatus()
        {
            var downloadStatus = string.Empty;
            lock (_NewBundleDownloadProgressDictLock)
            {
                var complete = NewBundleDownloadProgressDict.Values.Count(x => x.DownloadState == NewBundleDownloadProgress.BundleDownloadState.Complete);
                downloadStatus = string.Format("{0}/{1}", complete.ToString(), NewBundleDownloadProgressDict.Count.ToString());
            }
            return downloadStatus;
        }
        private float _PreviousProgress = 0;
        /// <summary>
        /// New service: the fraction of dictionary entries that are Complete, or 1 when the
        /// dictionary is empty. Old service: each ProgressList entry contributes
        /// (CompletedBundleFiles/TotalBundleFiles + Progress)/2, and these are averaged, with 1 for
        /// an empty list. For example, 2 of 4 files and Progress 0.6 give (0.5 + 0.6)/2 = 0.55.
        /// </summary>
        public float GetDownloadProgress()
        {
            float progress = (0f);
            if (UseNewBundleUpdateService)
            {
                lock (_NewBundleDownloadProgressDictLock)
                {
                    
                    var complete = NewBundleDownloadProgressDict.Values.Count(x => x.DownloadState == NewBundleDownloadProgress.BundleDownloadState.Complete);
                    if (NewBundleDownloadProgressDict.Count > 0)
                        progress = (float)complete / NewBundleDownloadProgressDict.Count;
                    else
                        progress = 1;

                }
                return progress;
            }

            for (int i = 0; i < ProgressList.Count; i++)
            {
                progress += ((ProgressList[i].CompletedBundleFiles / ((float)ProgressList[i].TotalBundleFiles) + ProgressList[i].Progress) / 2);
            }

            if (ProgressList.Count <= 0)
                progress = 1;
            else
                progress /= ProgressList.Count;
            GameController.Log("Bundle download Progress : " + progress+"::"+ProgressList.Count);
            // A result of 0 or less falls back to the last positive value, so the value shown does
            // not drop back to zero.
            if (progress > 0)
            {
                _PreviousProgress = progress;
                return progress;
            }
            else
            {
                return _PreviousProgress;
            }
        }

        /// <summary>
        /// Lowered by MultiTagCompleteCallback, which posts its callback once the count is at zero
        /// or below.
        /// </summary>
        private int DLCount = 0;
        /// <summary>
        /// Each completed tag decrements DLCount. When the count reaches zero or below, the
        /// callback is posted to the main thread.
        /// </summary>
        public void MultiTagCompleteCallback(Action callback, EvdaFen.WebService.BundleDownloadProgress theProgress)
        {
            DLCount--;
            UnityEngine.Debug.Log("Download done:Left:" + DLCount);
            // The first call made off the main thread also logs its stack trace. Done keeps that
            // from happening again.
            if (!EvdaFen.Threading.ThreadService.IsMainThread && !Done)
            {
                var stacktrace = UnityEngine.StackTraceUtility.ExtractStackTrace();
                Done = true;
                UnityEngine.Debug.Log("Stack:" + stacktrace);
            }
            if (DLCount <= 0)
            {
                UnityEngine.Debug.Log("Tag downloaded Done");
                EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                    {
                        callback();
                    });
            }
        }

        bool Done = false;

        #region Mystery Set, Pop-up
        /// <summary>
        /// Adds each ready item to the caller's Equipable list, which is appended to and never
        /// cleared. Returns true only when every solvavo item's file is present. Null entries are
        /// logged and skipped, and non-solvavo items always count as ready.
        /// </summary>
        public bool ItemsDownloaded(System.Collections.Generic.IEnumerable<SellaZo.Models.DB.Item> items, List<SellaZo.Models.DB.Item> Equipable)
        {
            var isDone = true;
            foreach (SellaZo.Models.DB.Item itm in items)
            {
                if (itm == null)
                {
                    UnityEngine.Debug.LogError("Why item null?");
                    continue;
                }
                if (itm.AssetType == "solvavo")
                {
                    string solvavoFileName = string.Empty;
                    solvavoFileName = itm.MaterialColorHdPvretc1PackageFileName;
                    solvavoFileName = Path.GetFileName(solvavoFileName);
                    if (_pbus.HaveFile(solvavoFileName))
                    {
                        Equipable.Add(itm);
                    }else
                    {
                        isDone = false;
                    }
                }
                else
                {
                    Equipable.Add(itm);
                }
            }
            return isDone;
        }
        /// <summary>
        /// Downloads all bundle according to item id list.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="Callback">List of item not downloaded and equipable at callback</param>
        public BundleDownloadProgress DownloadItems(IEnumerable<Item> items, Action<System.Collections.Generic.List<SellaZo.Models.DB.Item>> Callback = null)
        {
            // Collects the solvavo items whose file _pbus lacks. This list is what the callback
            // receives.
            System.Collections.Generic.List<SellaZo.Models.DB.Item> NeedDownload = new System.Collections.Generic.List<SellaZo.Models.DB.Item>();

            List<string> tagStrings = new List<string>();
            foreach (SellaZo.Models.DB.Item item in items)
            {
                if (item.AssetType == "solvavo")
                {
                    string solvavoFileName = string.Empty;
                    solvavoFileName = item.MaterialColorHdPvretc1PackageFileName;
                    solvavoFileName = Path.GetFileName(solvavoFileName);
                    if (_pbus.HaveFile(solvavoFileName))
                    {
                        continue;
                    }
                    NeedDownload.Add(item);
                    tagStrings.AddRange(_pbus.GetTags(solvavoFileName));
                }
            }
            // When something is missing, one combined download starts. The callback runs with
            // NeedDownload once the progress completes: directly if already on the main thread,
            // otherwise posted there. The progress object is returned for the caller to watch.
            if (tagStrings.Count > 0)
            {
                _pbus.DownloadBundle(tagStrings.ToArray());
                var bundleDownloadProgress = _pbus.GetBundleDownloadProgress(tagStrings.ToArray());
                bundleDownloadProgress.OnComplete += (progress) =>
                {
                    UnityEngine.Debug.Log("All items downloaded!!! Woohoo");
                    if (Callback != null)
                    {
                        if (ThreadService.IsMainThread)
                        {
                            Callback(NeedDownload);
                        }
                        else
                        {
                            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                {
							    Callback(NeedDownload);
						    });
                        }
                    }
                };
                return bundleDownloadProgress;

            }
            else
            {
                // With nothing missing, the callback runs only when called from the main thread,
                // receiving an empty list, and null is returned.
                if (ThreadService.IsMainThread && Callback != null)
                {
                    Callback(NeedDownload);
                }
            }
            return null;
        }
        #endregion

        #endregion

        /// <summary>
        /// The single instance that GetTagToDownload fills in and returns.
        /// </summary>
        TagToDownload _tagToDownload = new TagToDownload(string.Empty, 0, false,true,null);
        /// <summary>
        /// Writes the tag, level and both flags into _tagToDownload and returns that same object.
        /// </summary>
        TagToDownload GetTagToDownload(string tag,int level,bool forceDownload=false,bool checkedHistory=true)
        {
            _tagToDownload.Tag = tag;
            _tagToDownload.Level = level;
            _tagToDownload.ForceDownload = forceDownload;
            _tagToDownload.CheckedHistory = checkedHistory;
            return _tagToDownload;
        }

        /// <summary>
        /// Moves a downloaded file into streaming assets. It deletes any existing destination,
        /// creates the folder, then calls File.Move. Failures are logged, not thrown, so callers
        /// check the result on disk, as the download handler does.
        /// </summary>
        public void CopyFileDirectly(string fileName,string downloadedPath="")
        {
            var destFilePath = StoragePath.Instance.GetStreamingAssetsPath(new string[] { fileName });
            // With no downloadedPath, the source is the temporary path for the same file name.
            var sourceFilePath = (downloadedPath == string.Empty ? StoragePath.Instance.GetTemporaryPath(new string[] { fileName }) : downloadedPath);

            // Loops while the destination exists, clearing read-only before deleting. The catch
            // breaks the loop, so an undeletable file cannot spin it forever; File.Move then fails
            // and logs.
            while (File.Exists(destFilePath))
            {
                try {
                    if ((File.GetAttributes(destFilePath) & FileAttributes.ReadOnly) > 0)
                    {
                        File.SetAttributes(destFilePath, FileAttributes.Normal);
                    }
                    File.Delete(destFilePath);
                }
                catch (Exception e) {
 	                Debug.LogException(e);
                    break;
                }
            }
            var fileInfoPath = destFilePath;
            var directoryPath = Path.GetDirectoryName(fileInfoPath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            try
            {
                File.Move(sourceFilePath, destFilePath);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


        /// <summary>
        /// Names with no bundle info, ignored from then on by DownloadMissingFile.
        /// </summary>
        private System.Collections.Generic.List<string> IgnoreFileNameList = new List<string>();
        /// <summary>
        /// Names already sent for download. They are added when the request starts, not when it
        /// succeeds.
        /// </summary>
        private System.Collections.Generic.List<string> DownloadedFileNameList = new List<string>();
        /// <summary>
        /// Names requested before the game was entered, held until CheckForDownloadMissingFile
        /// replays them.
        /// </summary>
        private System.Collections.Generic.List<string> WaitForDownloadList = new List<string>();
        /// <summary>
        /// Replays every waiting name through DownloadMissingFile, whose own filters then apply.
        /// The list itself is not cleared.
        /// </summary>
        public void CheckForDownloadMissingFile()
        {
            foreach (var fileName in WaitForDownloadList)
            {
                this.DownloadMissingFile(fileName);
            }
        }

        /// <summary>
        /// Acts only on the new service. It needs the game to be entered, otherwise the name is
        /// parked, and a non-empty FurnitureDownloadPath, otherwise the call does nothing.
        /// </summary>
        public void DownloadMissingFile(string fileName)
        {
            
            if(this.UseNewBundleUpdateService==false)
            {
                return;
            }
            if(global::GameController.Instance.IsEnteredGame == false)
            {
                this.WaitForDownloadList.Add(fileName);
                return;
            }
            if (string.IsNullOrEmpty(global::GameController.Instance.FurnitureDownloadPath))
            {
                //Need login for withGGL.
                return;
            }
            if (IgnoreFileNameList.Contains(fileName) || DownloadedFileNameList.Contains(fileName))
            {
                return;
            }
            // Colons in the name become slashes before nbus maps the file to the name of the
            // outdated archive that holds it.
            if (fileName.Contains(":"))
            {
                fileName = fileName.Replace(':', '/');
            }
            var bundleFileInfo = string.Empty;
            // An empty result means no archive holds the file, so the name is ignored from then
            // on.
            bundleFileInfo = _pbus.nbus.GetOutdatedBundleZipName(string.Empty,fileName);
            UnityEngine.Debug.Log("Download missing file : " + fileName + " and need to download : " + bundleFileInfo);
            if (string.IsNullOrEmpty(bundleFileInfo) == false)
            {
                // The archive is fetched on a lowest-priority thread with no progress object, so
                // only the dictionary and the logs show the outcome.
                ThreadService.StartThread("DownloadMissingFile",()=>{
                    EvdaFenCrashReporter.Instance.LogBreadCrumbs("Download missing file , call DownloadBundle , tag:" + bundleFileInfo);
                    this._DownloadBundleByBundleFileInfo(bundleFileInfo,0,null);
                },
            	EvdaFen.Threading.WorkItemPriority.Lowest);
                
                DownloadedFileNameList.Add(fileName);
            }
            else
            {
                UnityEngine.Debug.LogError("bundle info is null "+fileName);
                IgnoreFileNameList.Add(fileName);
            }
            
        }
    }
}
