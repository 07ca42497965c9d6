using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

using fastJSON;
using Ionic.Zip;
using System.Linq;

using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Net.Protocol;
using EvdaFen.Threading;
using EvdaFen.WebService;

using System.Threading;
using System.Diagnostics;

using Amib.Threading;

namespace EvdaFen.WebService
{
    #region BundleUpdateService
    /// <summary>
    /// Subclasses override the virtual On* hooks to react to setup, check and download events.
    /// Instances are normally obtained through GetOrCreate, which also calls Init. The service
    /// holds per-instance progress, download counters and tag maps, while timeouts and the instance
    /// registry are static and shared by all instances.
    /// </summary>
    public class BundleUpdateService
            : IBundleUpdateServiceLaunchingHandler, IDisposable
    {
		
		/// <summary>
		/// Created in StartSetup, and only when UseNewBundleUpdateService is true; otherwise it
		/// stays null. GetVersionHash, GetAllTags and the new-path extraction and check handlers
		/// read it, so they need the flag and a started setup.
		/// </summary>
		public NewBundleUpdateService nbus = null;
		
		/// <summary>
		/// Read by StartSetup, ExtractInitialBundles, the check-for-update request and its
		/// handlers. Setting it after setup leaves nbus null while the new path is chosen, so it
		/// has to be set before Setup runs.
		/// </summary>
		public bool UseNewBundleUpdateService = false;
		
		#region DelegateHandler
		/// <summary>
		/// Setup hooks. OnSetupStart runs at the start of StartSetup on whichever thread runs
		/// setup. OnSetupComplete runs at the end of AfterSetup, which is queued through
		/// UIThreadDispatcher. OnSetupFailure runs when ExtractInitialBundles returns false, and in
		/// that case AfterSetup is not queued.
		/// </summary>
		public virtual void OnSetupComplete() {}
		public virtual void OnSetupStart() {}
		public virtual void OnSetupFailure() {}

		/// <summary>
		/// OnCheckForUpdateStart runs on the caller's thread inside CheckForUpdate. The complete
		/// and failure hooks are called from CheckComplete and from the error paths, which usually
		/// run on a worker thread started for the response handler.
		/// </summary>
		public virtual void OnCheckForUpdateComplete() { }
		public virtual void OnCheckForUpdateStart() { }
		public virtual void OnCheckForUpdateFailure() { }
		#endregion

        /// <summary>
        /// Only STATE_QUERYREADY changes behaviour here: IsBundleReady then answers from the tag
        /// maps built by DecodePackingList instead of the download list. The check-for-update
        /// response callbacks in this class set STATE_DOWNLOADING.
        /// </summary>
        public enum PackingListState {
            STATE_UNKNOWN,
            STATE_ERROR, 
            STATE_DOWNLOADING, 
            STATE_DOWNLOADED, 
            STATE_QUERYREADY,
        }
        public PackingListState PLState = PackingListState.STATE_UNKNOWN;

		#region Constant Strings

		/// <summary>
		/// Every history and package path lookup in this class uses this tag, so one history file
		/// and one package file serve all tags of a bundle set.
		/// </summary>
		public const string DefaultTag = "general";
		public const string DefaultBundleName = "default";

		// Bundle history reference filenames
		public const string BundleHistoryFileNameFormat = "bundle-history.{0}.json";

		// Bundle package reference filenames
		public const string BundlePackageFileNameFormat = "bundle-package.{0}.json";

		/// <summary>
		/// Fields are bundle name, tag, platform, texture quality and image multiplier. For
		/// example, bundle "default", tag "general", TextureQuality.hd and ImageQuality._2x give
		/// "default.general.&lt;platform&gt;-hd-2x", so the history file becomes
		/// "bundle-history.default.general.&lt;platform&gt;-hd-2x.json".
		/// </summary>
		public const string BundlePackageNameFormat = "{0}.{1}.{2}-{3}-{4}";

		#endregion

		#region Static Declarations

		/// <summary>
		/// Registry used by GetOrCreate, Reset and ClearHistory. The outer key is the concrete
		/// service type; the inner key is the comma-joined string of web service, image multiplier,
		/// platform, texture quality, version hash and bundle name.
		/// </summary>
		private static Dictionary<Type, Dictionary<string, BundleUpdateService>>
				_bundleUpdateServices = new Dictionary<Type, Dictionary<string, BundleUpdateService>>();
		/// <summary>
		/// Seconds that CheckForUpdateEnumerator waits, frame by frame, for an internet connection
		/// before it reports the no-connection error.
		/// </summary>
		public static int CheckForUpdateTimeout = 30;
		/// <summary>
		/// Extra milliseconds slept on each poll of a running download when above zero. With the
		/// default of 1, each poll sleeps about 2 ms, because the loop adds its own 1 ms sleep.
		/// </summary>
		public static int DownloadTimeout = 1;
		/// <summary>
		/// Milliseconds slept after each zip entry's progress update when above zero; 0 adds no
		/// delay.
		/// </summary>
		public static int ExtractTimeout = 0;
		/// <summary>
		/// Milliseconds slept between retries on a locked file in CopyDirectoriesAndFiles and after
		/// each MoveProgress call. At 0 the retries loop without sleeping.
		/// </summary>
		public static int CopyAndMoveTimeout = 0;
		/// <summary>
		/// Buffer size given to every ZipFile opened here; 128 * 1024 = 131072 bytes.
		/// </summary>
		public static int ZipBufferSize = 128 * 1024;	// 128KB

		public static bool HistoryChecked = false;

		/// <summary>
		/// When zero or more, DiskSpaceAvailable returns this value instead of asking the platform.
		/// The default of -1 means the real free space of the cache path is used.
		/// </summary>
		public static long FakeDiskSpaceAvailable = -1;

		#endregion

		#region Enum and Delegates

		/// <summary>
		/// The numeric values are cast to int and formatted as "{0}x", so _2x becomes "2x" in
		/// package names, registry keys and server requests. Changing a value changes those
		/// strings.
		/// </summary>
		public enum ImageQuality
		{
			// these values is used to specify the image asset multiplier, DO NOT change this
			_1x = 1,
			_2x = 2,
			_4x = 4,
		}

		/// <summary>
		/// Names are sent through ToString into package file names, registry keys and server
		/// requests, so renaming a member changes which files and server data match.
		/// </summary>
		public enum TextureQuality
		{
			// lite asset, used for stable asset
			md,
			ld,

			// new asset, used for latest/dev-daily asset
			sd,
			hd,
			hd_pvr,
			hd_pvretc1,
			xd,
			xd_pvr,
			xd_pvretc1,
			ud,
		}

		/// <summary>
		///  Mode of the original VersionHash passed in from caller
		/// </summary>
		public enum VersionHashMode
		{
			stable,
			latest,
			custom,
		}

		/// <summary>
		/// Bundle counts handed to ProgressDelegate. It is a struct, so each delegate call receives
		/// a copy.
		/// </summary>
		public struct SimpleBundleProgress
		{
			public int TotalCount;
			public int CurrentCount;
		}

		public delegate void SimpleProgressDelegate(SimpleBundleProgress SimpleProgress);
		/// <summary>
		/// Called from DownloadBundle on the caller's thread and from ProcessBundles on a worker
		/// thread: first with 0 of N, then once per finished bundle, and finally with 0 of 0 after
		/// the loop ends.
		/// </summary>
		public SimpleProgressDelegate ProgressDelegate = null;
		
		#endregion

		#region Public Member Properties

		/// <summary>
		/// Passed through DownloadEachBundle to FileDownloaderFactory.Create to choose the
		/// downloader; nothing else in this class reads it.
		/// </summary>
		public bool AllowWWW = false;

		//
		// backward compatible, please use CheckForUpdateSettings.IgnoreMinorVersion instead
		//
		[Obsolete("Use CheckForUpdateSettings.IgnoreMinorVersion instead", true)]
		public static bool IgnoreMinorVersionWhenCheckForUpdate = false;

		//
		// general setup progress
		//
		private BundleUpdateProgress _setupProgress = new BundleUpdateProgress()
        {
            State = BundleUpdateProgressState.Idle,
        };
        /// <summary>
        /// Setup progress. An Error is logged only when the state changes, so repeated errors in
        /// the same state are not logged again. Processing values are also copied to
        /// OverallProgress; Checking, Extracting and SetupComplete are not.
        /// </summary>
        public BundleUpdateProgress SetupProgress {
            get {
                return _setupProgress;
            }
            protected set {
                    // The null test covers a field cleared by a subclass; a null previous value
                    // counts as a state change.
                    if ((_setupProgress == null) || (_setupProgress.State != value.State)) {
                    if (value.State == BundleUpdateProgressState.Error) {
                        Debug.LogError(value.ToString());
                    }
                }
                _setupProgress = value;
                if (value.State == BundleUpdateProgressState.Processing) {
                    OverallProgress = value;
                }
            }
        }

        //
        // general setup progress
        //
        private BundleUpdateProgress _setupCurrentProgress = new BundleUpdateProgress()
        {
            State = BundleUpdateProgressState.Idle,
        };
        /// <summary>
        /// Per-entry extraction progress from ExtractInitialBundleProgress and ExtractProgress.
        /// Unlike the other progress setters, it does not feed OverallProgress.
        /// </summary>
        public BundleUpdateProgress CurrentSetupProgress {
            get {
                return _setupCurrentProgress;
            }
            protected set {
                if ((_setupCurrentProgress == null) || (_setupCurrentProgress.State != value.State)) {
                    if (value.State == BundleUpdateProgressState.Error) {
                        Debug.LogError(value.ToString());
                    }
                }
                _setupCurrentProgress = value;
            }
        }

        //
        // specific setup progress: checking for update
        //
        private BundleUpdateProgress _checkForUpdateProgress = new BundleUpdateProgress()
        {
            State = BundleUpdateProgressState.Idle,
        };
        /// <summary>
        /// Holds the Checking, Verifying, Error and CheckComplete states of check-for-update, plus
        /// the no-internet error from DownloadBundle. Only Processing values are copied to
        /// OverallProgress.
        /// </summary>
        public BundleUpdateProgress CheckForUpdateProgress {
            get {
                return _checkForUpdateProgress;
            }
            protected set {
                if ((_checkForUpdateProgress == null) || (_checkForUpdateProgress.State != value.State)) {
                    if (value.State == BundleUpdateProgressState.Error) {
                        Debug.LogError(value.ToString());
                    }
                }
                _checkForUpdateProgress = value;
                if (value.State == BundleUpdateProgressState.Processing) {
                    OverallProgress = value;
                }
            }
        }

        //
        // specific setup progress: downloading one bundle file
        //
        private BundleUpdateProgress _currentProgress = new BundleUpdateProgress()
        {
            State = BundleUpdateProgressState.Idle,
        };
        /// <summary>
        /// Per-bundle download and extract progress. Processing, Error and UpdateComplete are
        /// copied to OverallProgress, while Downloading, Extracting and Verifying stay here, so
        /// OverallProgress keeps the batch totals during per-file updates.
        /// </summary>
        public BundleUpdateProgress CurrentProgress {
            get {
                return _currentProgress;
            }
            protected set {
                if ((_currentProgress == null) || (_currentProgress.State != value.State)) {
                    if (value.State == BundleUpdateProgressState.Error) {
                        Debug.LogError(value.ToString());
                    }
                }
                _currentProgress = value;

                // Values outside these three states are stored in CurrentProgress only.
                switch (value.State) {
                    case BundleUpdateProgressState.Processing:
                    case BundleUpdateProgressState.Error:
                    case BundleUpdateProgressState.UpdateComplete:
                        OverallProgress = value;
                        break;
                }
            }
        }

        //
        // Overall setup progress (download and extract)
        //
        private BundleUpdateProgress _overallProgress = new BundleUpdateProgress()
        {
            State = BundleUpdateProgressState.Idle,
        };
        /// <summary>
        /// Written only through the other progress setters and by GetDownloadListAndBundleHistory;
        /// readers see the last value that any of them forwarded.
        /// </summary>
        public BundleUpdateProgress OverallProgress {
            get {
                return _overallProgress;
            }
            protected set {
                _overallProgress = value;
            }
        }

        //
        // backward compatible setting, now all moved to CheckForUpdateSettings
        //
        public IUpdateServiceWebService WebService {
            get;
            private set;
        }
        /// <summary>
        /// Defaults to empty settings and is replaced by Init when a non-null object is passed.
        /// Platform, texture quality, image quality, version hash and IgnoreMinorVersion are read
        /// from here for paths and requests.
        /// </summary>
        private CheckForUpdateSettings _settings = new CheckForUpdateSettings();
        /// <summary>
        /// When null or empty, GetPackageName uses the tag alone. GetOrCreate substitutes
        /// DefaultBundleName, so cached instances always have a name.
        /// </summary>
        public string BundleName {
            get;
            private set;
        }

        //
        // Bundle History Info
        //
        private BundleHistoryInfo bundleHistoryInfo = null;
        /// <summary>
        /// Loaded lazily from the default history path on first read. Dispose sets the field to
        /// null, so the next read loads it again from storage.
        /// </summary>
        public BundleHistoryInfo BundleHistoryInfo {
            get {
                if (bundleHistoryInfo == null) {
                    bundleHistoryInfo = BundleHistoryInfo.Get(GetHistoryPath(DefaultTag));
                }
                return bundleHistoryInfo;
            }
            private set {
                bundleHistoryInfo = value;
            }
        }

        //
        // Bundle Update Info
        //
        public BundleUpdateInfo BundleUpdateInfo;

        /// <summary>
        /// Filled by the gather callback passed to DownloadBundle, then read by
        /// ComputeCompletedSizeAndCount and ProcessBundles on the worker thread.
        /// </summary>
        protected List<BundleFileInfo> _downloadList;
        /// <summary>
        /// Start at the bundle-set totals minus what is still to download, and grow by one bundle
        /// at a time in ProcessBundles.
        /// </summary>
        private int _completedCount;
        private long _completedSize;

        //
        // Application Accossciated
        //
        public string ApplicationVersion = ApplicationDetails.CurrentDetails.ApplicationVersion;
        public string ApplicationBuildVersion {
            get {
                StringBuilder builder = new StringBuilder();
                builder.Append(this.ApplicationVersion);

                if (!String.IsNullOrEmpty(ApplicationDetails.CurrentDetails.BuildVersion)) {
                    builder.AppendFormat("@{0}", ApplicationDetails.CurrentDetails.BuildVersion);
                }

                if (ApplicationDetails.CurrentDetails.BundleVersionCode > 0) {
                    builder.AppendFormat("#{0}", ApplicationDetails.CurrentDetails.BundleVersionCode);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Holds the message of the most recent extraction error; later errors overwrite earlier
        /// ones.
        /// </summary>
        public string ExtractInitialBundleErrorMsg = string.Empty;
        /// <summary>
        /// Set to true only by the new-path extraction when free space is below the total initial
        /// bundle size; ExtractInitialBundles then returns false.
        /// </summary>
        public bool ExtractInitialBundlesNotEnoughSpace;
        /// <summary>
        /// Set by the new-path extraction to twice the summed size of the initial bundles, for
        /// callers to report how much space is needed.
        /// </summary>
        public long InitialBundleRequiredSpace;

        #endregion

        /// <summary>
        /// CustomLog forwards download messages here; when no handler is set, the messages are
        /// dropped.
        /// </summary>
        public Action<string> LogCallbackHandler; 
        public void CustomLog(string msg) {
	        if (LogCallbackHandler != null) {
		        LogCallbackHandler(msg);
	        }
        }

        /// <summary>
        /// Shadows UnityEngine.Debug inside this class, so Debug.LogError and the other Debug calls
        /// go to this logger. Code that wants Unity's own logger writes UnityEngine.Debug in full.
        /// </summary>
        protected BundleUpdateServiceDebugLogger Debug;
        
        #region Constructor and Init

        /// <summary>
        /// Only builds the logger and clears the completion flags. WebService and settings come
        /// from Init, which GetOrCreate calls right after construction.
        /// </summary>
        public BundleUpdateService()
        {
            Debug = new BundleUpdateServiceDebugLogger(this);
            IsSetupComplete = false;
            IsCheckForUpdateComplete = false;
        }

        /// <summary>
        /// Stores the web service, settings and bundle name. A null settings argument keeps the
        /// current settings object.
        /// </summary>
        public virtual void Init(IUpdateServiceWebService webService, CheckForUpdateSettings settings,
            string bundleName = null)
        {
            this.WebService = webService;
            if (settings != null) {
                this._settings = settings;
            }

            this.BundleName = bundleName;
        }

        #endregion Constructor and Init

        //
        // this method is for client to check whether the bundles are ready
        //
        [Obsolete("Use IsAllBundleReady() instead")]
        public bool IsBundleReady()
        {
            return IsBundleReady((string[])null);
        }
        
        /// <summary>
        /// Passes a null tag array, which the download-list branch of IsBundleReady treats as the
        /// request for the whole bundle set.
        /// </summary>
        public bool IsAllBundleReady() {
            return this.IsBundleReady((string[])null);
        }

        /// <summary>
        /// Answers in one of two ways. With PLState at STATE_QUERYREADY it checks the history for
        /// every bundle file that TagBunMapping lists under each given tag, and returns false at
        /// the first file not downloaded. Tags missing from the map are skipped, so only known tags
        /// can make the result false. Otherwise it falls back to the legacy BundleUpdateInfo
        /// download list.
        /// </summary>
        public bool IsBundleReady(params string[] tags)
        {
			// The history is read fresh from storage here instead of through the cached
			// BundleHistoryInfo property.
			if (PLState == PackingListState.STATE_QUERYREADY) {
				string HistoryFilename = this.GetHistoryPath(DefaultTag);
				BundleHistoryInfo bh = BundleHistoryInfo.Get(HistoryFilename);
				bool tagFound = false;
				bool allFiles = true;
				foreach (string tag in tags) {
					if (TagBunMapping.ContainsKey(tag)) {
						tagFound = true;
						bool spam = false;
						if (tag == "level-4") {
							spam = true;
						}

						// Each bundle filename was added to TagBunMapping by DecodeBunKVP, and
						// only when PlatformFiles also contained it.
						foreach (string bunfp in TagBunMapping[tag]) {

							if (!bh.IsDownloaded(bunfp)) {
								if (spam) {
									UnityEngine.Debug.Log (tag+":File not downloaded:"+bunfp);	
								}						
								return false;
							}
						}
					}
				}
				return allFiles;
			}
			else {						
	            // Download-list branch: the bundle set must be valid and the user history file
	            // must exist in secure storage before any tag is looked at.
	            BundleUpdateInfo info = BundleUpdateInfo.GetOrCreate(this, DefaultTag);

	            if (!info.IsValid) {
	                return false;
	            }
	
	            string historyPath = GetHistoryPath(DefaultTag);
	            // With no history file on disk the bundles count as not ready, even when the
	            // download list would be empty.
	            if (!File.Exists(StoragePath.Instance.GetSecureDocumentPath(historyPath))) {
	                return false;
	            }
	
	            BundleHistoryInfo hisInfo = BundleHistoryInfo.Get(historyPath);
	
	            // Each tag is checked on its own, so a single tag with any pending bundle makes
	            // the whole result false. The else branch passes the null or empty array straight
	            // to GetDownloadList.
	            if ((tags != null) && (tags.Length > 0)) {
	                foreach (string tag in tags) {
	                    if (info.GetDownloadList(hisInfo, tag).Count > 0) {
	                        return false;
	                    }
	                }
	                return true;
	            } else {
	                return info.GetDownloadList(hisInfo, tags).Count == 0;
	            }
			}
        }

        /// <summary>
        /// On the new path the hash comes from nbus, which exists only after StartSetup.
        /// GetTempPath builds its folder from this value, so the temp download folder changes when
        /// the hash changes.
        /// </summary>
        public string GetVersionHash()
        {
	        if (UseNewBundleUpdateService) {
		        return nbus.VersionHash;
	        }
            return BundleUpdateInfo.GetOrCreate(this, DefaultTag).VersionHash;
        }

        /// <summary>
        /// Uses nbus on the new path and the legacy bundle info otherwise. AllBundleTags caches the
        /// first result of this call.
        /// </summary>
        public List<string> GetAllTags()
        {
	        if (UseNewBundleUpdateService) {
		        return nbus.GetAllTags();
	        }
            return BundleUpdateInfo.GetOrCreate(this, DefaultTag).GetAllTags();
        }

        /// <summary>
        /// Calls IsBundleReady once per tag, and each call reads the history from storage again.
        /// </summary>
        public List<string> GetIncompleteTags()
        {
            return GetAllTags().FindAll(
                delegate (string tag) {
                    return !IsBundleReady(tag);
                }
            );
        }

        /// <summary>
        /// Reads the legacy bundle info only. An empty or null tag returns all bundles; otherwise
        /// only the bundles carrying that tag.
        /// </summary>
        public List<BundleFileInfo> GetAllBundleFiles(string tag = null)
        {
            if (string.IsNullOrEmpty(tag)) {
                return BundleUpdateInfo.GetOrCreate(this, DefaultTag).GetAllBundles();
            } else {
                return BundleUpdateInfo.GetOrCreate(this, DefaultTag).GetBundlesByTags(tag);
            }
        }

        /// <summary>
        /// Returns a file name relative to storage roots; callers resolve it with StoragePath
        /// (secure documents, cache or streaming assets). An empty tag falls back to DefaultTag.
        /// </summary>
        public string GetHistoryPath(string tag)
		{
			if (string.IsNullOrEmpty(tag)) {
				tag = DefaultTag;
			}
			return string.Format(BundleHistoryFileNameFormat, GetPackageName(tag));
		}

		public string GetPackagePath(string tag)
		{
			if (string.IsNullOrEmpty(tag)) {
				tag = DefaultTag;
			}
			return string.Format(BundlePackageFileNameFormat, GetPackageName(tag));
		}

		/// <summary>
		/// With no BundleName the tag alone names the package. Otherwise the full format adds
		/// platform, texture quality and image multiplier, so changing any of these settings points
		/// to different package and history files.
		/// </summary>
		protected string GetPackageName(string tag)
		{
			if (string.IsNullOrEmpty(this.BundleName)) {
				return tag;
			}

			return string.Format(BundlePackageNameFormat,
				this.BundleName,
				tag,
				_settings.Platform.ToString(),
				_settings.TextureQuality.ToString(),
				string.Format("{0}x", (int)_settings.ImageQuality)
			);
		}

        #region Setup Union Bundle History Info and Union Bundle Update Info

        /// <summary>
        /// Any state other than Idle counts as started, including Error. After a failed setup,
        /// later Setup and SetupAsync calls on the same instance therefore return at once.
        /// </summary>
        private bool IsSetupStarted
        {
            get {
                return SetupProgress.State != BundleUpdateProgressState.Idle;
            }
        }

        /// <summary>
        /// Set only by AfterSetup. CheckForUpdate refuses to start until it is true.
        /// </summary>
        public bool IsSetupComplete
        {
            get; private set;
        }

        /// <summary>
        /// Set by CheckComplete. Once true, CheckForUpdate logs a warning and returns, so each
        /// instance checks at most once.
        /// </summary>
        public bool IsCheckForUpdateComplete
        {
            get; protected set;
        }

        /// <summary>
        /// Empty hook for subclasses; nothing in this class calls it.
        /// </summary>
        public virtual void Shutdown()
        {
        }

        /// <summary>
        /// Same guards and error handling as Setup, but StartSetup runs on a pooled or service
        /// thread. BeforeSetup and both version flags run on the caller's thread first. This
        /// matters because the flags are cached there before AfterSetup stores the new build
        /// version in preferences.
        /// </summary>
        public virtual void SetupAsync() {
            if (this.IsSetupStarted) {
                return;
            }
            if (IsSetupComplete) {
                return;
            }

            try {
				this.BeforeSetup();
	
		        // The values are read into locals so the worker delegate captures them; the lazy
		        // properties are cached on this instance at this point.
		        bool isAppVersionChanged = this.IsAppVersionChanged;
				bool isNewlyInstalled = this.IsNewlyInstalled;
				// When ParallelBundleUpdateServiceThreadManager exists, its Main channel is used;
				// otherwise ThreadService starts a named work item. Both run at lowest priority,
				// and both catch exceptions into an Error SetupProgress.
				if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
					ParallelBundleUpdateServiceThreadManager.StartThread(
					    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
					    delegate()
					    {
							try {
								this.StartSetup(isAppVersionChanged, isNewlyInstalled, this.AfterSetup);
							}
							catch (System.Exception ex)
							{
								Debug.LogError("Setup error: {0}", ex.ToString());
								BundleUpdateProgress newProgress = new BundleUpdateProgress();
								newProgress.State = BundleUpdateProgressState.Error;
								newProgress.Message = string.Format("Setup error: {0}", ex.ToString());
								this.SetupProgress = newProgress;
							}
					    },
					    Amib.Threading.WorkItemPriority.Lowest
					);
				} else {
					// Fallback when the parallel manager was never instantiated. The thread name
					// includes this instance's ToString.
					ThreadService.StartThread (
					    string.Format("Thread of {0}", this),
										delegate() {
											try {
												this.StartSetup (isAppVersionChanged, isNewlyInstalled, this.AfterSetup);
											} catch (System.Exception ex) {
												Debug.LogError ("Setup error: {0}", ex.ToString ());
												BundleUpdateProgress newProgress = new BundleUpdateProgress ();
												newProgress.State = BundleUpdateProgressState.Error;
												newProgress.Message = string.Format ("Setup error: {0}", ex.ToString ());
												this.SetupProgress = newProgress;
											}
										},
										EvdaFen.Threading.WorkItemPriority.Lowest
					);
				}
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Setup error: {0}", ex.ToString());
                BundleUpdateProgress newProgress = new BundleUpdateProgress();
                newProgress.State = BundleUpdateProgressState.Error;
                newProgress.Message = string.Format("Setup error: {0}", ex.ToString());
                this.SetupProgress = newProgress;
            }
        }	// SetupAsync()

        /// <summary>
        /// Runs StartSetup on the caller's thread. AfterSetup is still handed to UIThreadDispatcher
        /// rather than called directly, so IsSetupComplete is set when the dispatcher runs it. Any
        /// exception becomes an Error SetupProgress, which blocks later setup attempts on this
        /// instance.
        /// </summary>
        public virtual void Setup()
        {
            if (this.IsSetupStarted) {
                return;
            }
            if (IsSetupComplete) {
                return;
            }

            try {
				this.BeforeSetup();
		
				bool isAppVersionChanged = this.IsAppVersionChanged;
				bool isNewlyInstalled = this.IsNewlyInstalled;
				
				this.StartSetup(isAppVersionChanged, isNewlyInstalled,
					this.AfterSetup);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Setup error: {0}", ex.ToString());
                BundleUpdateProgress newProgress = new BundleUpdateProgress();
                newProgress.State = BundleUpdateProgressState.Error;
                newProgress.Message = string.Format("Setup error: {0}", ex.ToString());
                this.SetupProgress = newProgress;
            }
        }	// Setup()

		/// <summary>
		/// Moving SetupProgress out of Idle is what makes IsSetupStarted true, so a second Setup
		/// call made while this one runs returns early.
		/// </summary>
		protected virtual void BeforeSetup() {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Checking;
            newProgress.Message = "starting setup";
            this.SetupProgress = newProgress;
		}

		/// <summary>
		/// The order of steps matters. Stale package JSON copies are removed on a build change
		/// before RestorePackageJson copies the packaged one in. The package JSON must be in place
		/// before BundleUpdateInfo.Load or the nbus constructor reads it. The history is restored
		/// before outdated files are cleaned and initial bundles are extracted, because both update
		/// it. Extraction runs only on a fresh install or a build change.
		/// </summary>
		protected virtual void StartSetup(bool isAppVersionChanged, bool isNewlyInstalled, Action afterSetup) {
			this.OnSetupStart(); 
			
			// move package.json from
			// App/data/bundles
			// to
			// Documents/local/{ApplicationVersion}/
			// The packing list is supposed to go with the version, so we separate
			// the contents by application version
			StoragePath storage = StoragePath.Instance;
			string packagePath = this.GetPackagePath(DefaultTag);
			string userPackagePath = storage.GetSecureDocumentPath(packagePath);
			string historyPath = this.GetHistoryPath(DefaultTag);
			string userHistoryPath = storage.GetSecureDocumentPath(historyPath);

			// On the legacy path only the temp bundles folder is created here; the new path does
			// not create it.
			if (!UseNewBundleUpdateService) {
				this.SetupAndCleanupTempFolder();
			}			
			// Only the package JSON copies are cleared. The user history file stays, so download
			// history from the previous build carries over.
			if (isAppVersionChanged) {
				this.CleanupBundlePackageJson(packagePath, historyPath, userPackagePath);
			}
			// Copies the packaged package JSON into secure storage only when no user copy exists,
			// and pulls the bundle_info database out with it.
			this.RestorePackageJson(packagePath, userPackagePath);
			
			// The new path builds nbus from the secure document and streaming assets roots instead
			// of loading the legacy bundle info.
			if (UseNewBundleUpdateService) {
				nbus = new NewBundleUpdateService(storage.SecureDocumentPath,storage.StreamingAssetsPath);
			}
			else {
				BundleUpdateInfo.GetOrCreate(this, DefaultTag).Load();
			}


			// The history is copied from the app package only when the user has none, so an
			// existing history survives an upgrade.
			this.RestorePackageJson(historyPath, userHistoryPath);
			
			if (isAppVersionChanged) {
				if (!UseNewBundleUpdateService) {
					this.CleanupOutdatedBundledFiles(historyPath);
				}
			}

			// When ExtractInitialBundles fails, afterSetup is not queued, so IsSetupComplete stays
			// false. SetupProgress keeps the state set by extraction, which is Error for legacy
			// bundle failures.
			if (isAppVersionChanged || isNewlyInstalled)
			{
                if (this.ExtractInitialBundles(historyPath)) {
                    // Have to use InvokeOrEnqueue, because this method might be called from a thread
                    UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(afterSetup);
                } else {
                    this.OnSetupFailure();
                }
			}
			else {
				UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(afterSetup);
			}

		}

		/// <summary>
		/// Storing the current build version means the next launch, in a fresh instance, sees
		/// neither a version change nor a new install. The flags already cached on this instance do
		/// not change.
		/// </summary>
		protected virtual void AfterSetup() {
			this.UpdateLastAppVersion();

			BundleUpdateProgress newProgress = new BundleUpdateProgress();
			newProgress.State = BundleUpdateProgressState.SetupComplete;
			newProgress.Message = "setup complete";
			this.SetupProgress = newProgress;

			this.IsSetupComplete = true;

			this.OnSetupComplete();
		}

        /// <summary>
        /// True only when a previous version is stored and differs from ApplicationBuildVersion.
        /// For example, stored "1.2.3@45" against current "1.2.3@46" gives true, while an empty
        /// stored value gives false and counts as a new install instead.
        /// </summary>
        private bool? isAppVersionChanged = null;
        public bool IsAppVersionChanged {
            get {
                if (isAppVersionChanged == null) {
                    string lastVersion = this.GetLastAppVersion();

                    isAppVersionChanged = !string.IsNullOrEmpty(lastVersion) &&
                        !lastVersion.Equals(this.ApplicationBuildVersion);
                }

                return isAppVersionChanged.Value;
            }
        }

        /// <summary>
        /// True when no last version was stored, meaning setup has never finished on this device.
        /// The value is cached on first read.
        /// </summary>
        private bool? isNewlyInstalled = null;
        public bool IsNewlyInstalled
        {
    		get {
                if (isNewlyInstalled == null) {
                    string lastVersion = this.GetLastAppVersion();

                    isNewlyInstalled = string.IsNullOrEmpty(lastVersion);
                }

                return isNewlyInstalled.Value;
            }
        }

        private string lastAppVersion;

        /// <summary>
        /// A non-empty value is cached after the first read. An empty result is read from
        /// Preferences again on every call.
        /// </summary>
        public string GetLastAppVersion()
        {
            if (string.IsNullOrEmpty(this.lastAppVersion)) {
				this.lastAppVersion = Preferences.Instance.GetString("bus_last_app_version");
            }
            return this.lastAppVersion;
        }

        /// <summary>
        /// Creates the bundles/&lt;version hash&gt; temp folder and nothing more; CreateDirectory
        /// does nothing when the folder already exists.
        /// </summary>
        private void SetupAndCleanupTempFolder()
        {
            string tempBundlesFolder = this.GetTempPath(string.Empty);
            Directory.CreateDirectory(tempBundlesFolder);
        }

        /// <summary>
        /// Deletes the cache and streaming-assets copies of both package and history, and the
        /// secure-storage package JSON. File.Delete does not throw for missing files, so absent
        /// copies are fine. The secure-storage history is left in place.
        /// </summary>
        private void CleanupBundlePackageJson(string packagePath, string historyPath, string userPackagePath)
        {
			BundleUpdateProgress newProgress = new BundleUpdateProgress();
			newProgress.State = BundleUpdateProgressState.Processing;
			newProgress.Message = "cleaning up bundle package json";
			this.SetupProgress = newProgress;
			
			StoragePath storage = StoragePath.Instance;
			
			// delete cache path
			{
				string cachePackagePath = storage.GetCachePath(packagePath);
				File.Delete(cachePackagePath);
			}
			{
				string cacheHistoryPath = storage.GetCachePath(historyPath);
				File.Delete(cacheHistoryPath);
			}
			
			// delete streaming assets path
			{
				string streamingPackagePath = storage.GetStreamingAssetsPath(packagePath);
				File.Delete(streamingPackagePath);
			}
			{
				string streamingHistoryPath = storage.GetStreamingAssetsPath(historyPath);
				File.Delete(streamingHistoryPath);
			}
						
			// delete userland packagejson, because we are sure, new minor version also
			// includes the new packagejson		
			File.Delete(userPackagePath);
        }

		/// <summary>
		/// Copies bundle_info.bun from the app package to a temp path, unzips each entry into the
		/// StreamingAssets root, then deletes the temp copy. A failed entry is logged, stored in
		/// ExtractInitialBundleErrorMsg, and the loop moves on to the next entry.
		/// </summary>
		private void CopyBundleInfoDb() {
			string bundleInfoBundle = "bundle_info.bun";
			if (PlatformFileUtilities.Instance.FileExists(bundleInfoBundle)) {
				string downloadedPath = StoragePath.Instance.GetTemporaryPath(bundleInfoBundle);
				PlatformFileUtilities.Instance.CopyFile(bundleInfoBundle, downloadedPath, 1);
				using (ZipFile zip = new ZipFile(downloadedPath)) {
					zip.BufferSize = ZipBufferSize;
					zip.ParallelDeflateThreshold = -1L;
					
	                foreach (ZipEntry entry in zip.Entries) {
						// GetEntryPathInFolder throws for an entry that resolves outside
						// StreamingAssets. That exception is outside the per-entry try, so it ends
						// the whole method.
						string path = GetEntryPathInFolder(StoragePath.Instance.StreamingAssetsPath,
							StoragePath.Instance.StreamingAssetsPath + "/" + entry.FileName);
	                    try {
	                    	 var s = System.IO.File.Create(path);
                        	entry.Extract(s);
							s.Close();
	                    } catch (System.Exception ex) {
		                    UnityEngine.Debug.LogError("Exception during extract initial bundles");
		                    this.ExtractInitialBundleErrorMsg = ex.Message;
		                    UnityEngine.Debug.LogException(ex);
	                    }
	                }
				}

				// A copied file can carry the read-only attribute, and File.Delete fails on
				// read-only files, so the attribute is cleared first. The same pattern recurs
				// before every delete in this class.
				if ( (File.GetAttributes(downloadedPath) & FileAttributes.ReadOnly) > 0) {
					File.SetAttributes(downloadedPath, FileAttributes.Normal);
				}
				File.Delete(downloadedPath);
			}
		}
        
        /// <summary>
        /// Loads the packaged file through FileRequestManager and writes its bytes to the user
        /// path, but only when the user copy is missing. The method is used for both the package
        /// and the history file, so CopyBundleInfoDb can run twice in one setup.
        /// </summary>
        private void RestorePackageJson(string packagePath, string userPackagePath)
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Processing;
            newProgress.Message = "restoring bundle package json";
            this.SetupProgress = newProgress;

			// An existing user copy is never overwritten here. On a build change,
			// CleanupBundlePackageJson deletes it first so that this copy can happen.
			if (!File.Exists(userPackagePath)) {
				if (FileRequestManager.FileExists(packagePath)) {
			        FileRequest request = new FileRequest();
			        request.Load(packagePath);

			        File.WriteAllBytes(userPackagePath, request.Data);
					// copy over bundle_info.bundle file to persistent storage
					// to prevent the need to query and load from streaming assets
					CopyBundleInfoDb();
				}
			}
        }

        private void ResetBundleHistory(string packagePath, string userPackagePath)
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Processing;
            newProgress.Message = "reset bundle history json";
            this.SetupProgress = newProgress;

            if (File.Exists(userPackagePath)) {
                if (FileRequestManager.FileExists(packagePath)) {
                    FileRequest request = new FileRequest();
                    request.Load(packagePath);

                    string text = System.Text.Encoding.UTF8.GetString(request.Data);
                    BundleHistoryInfo from = BundleHistoryInfo.Create(text);

                    BundleHistoryInfo to = BundleHistoryInfo.Get(this.GetHistoryPath(DefaultTag));
                    to.Reset(from);
                }
            }
        }

        /// <summary>
        /// For each direct-mode bundle, deletes its cache copy. When the app package also contains
        /// the bundle, it deletes the streaming-assets copy and sets the history md5 to the
        /// packing-list value, so the packaged file counts as current. Progress is posted after
        /// every bundle, direct-mode or not.
        /// </summary>
        private void CleanupOutdatedBundledFiles(string historyPath)
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Processing;
            newProgress.Message = "cleaning up outdated bundle files";
            this.SetupProgress = newProgress;

			StoragePath storage = StoragePath.Instance;
			BundleUpdateInfo bundleUpdateInfo
                = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
            BundleHistoryInfo bundleHistoryInfo
                = BundleHistoryInfo.Get(historyPath);

			List<BundleFileInfo> bfis = bundleUpdateInfo.GetAllBundles();
			int total = bfis.Count;
			int current = 0;
			foreach (BundleFileInfo bfi in bfis) {
				// Only direct-mode bundles are files on their own; zipped bundles are left for
				// extraction or download.
				if (bfi.DirectMode) {
					if (File.Exists(storage.GetCachePath(bfi.Name))) {
						File.Delete(storage.GetCachePath(bfi.Name));
					}
					
					// Check the one we are about to update!
					if (PlatformFileUtilities.Instance.FileExists (bfi.Name)) {
						// Delete old bundle files.
						if (File.Exists(storage.GetStreamingAssetsPath(bfi.Name))) {
							File.Delete(storage.GetStreamingAssetsPath(bfi.Name));
						}
						// Writes the packing-list md5 into the history so the bundle is left out
						// of the download list later.
						bundleHistoryInfo.SetOrRemoveMd5(bfi.Name, bfi.Md5);
					}
				}

                newProgress = new BundleUpdateProgress();
                newProgress.State = BundleUpdateProgressState.Processing;
                newProgress.Message = "cleaning up outdated bundle files";
                newProgress.FileName = bfi.Name;
				newProgress.CurrentCount = ++current;
				newProgress.TotalCount = total;
                this.SetupProgress = newProgress;
			}
        }

        /// <summary>
        /// Called around each legacy initial bundle that exists in the app package, before the copy
        /// or unzip and after its md5 is recorded.
        /// </summary>
        protected virtual void OnExtractInitialBundleFileStart(BundleFileInfo bfi) { }
        protected virtual void OnExtractInitialBundleFileComplete(BundleFileInfo bfi) { }

		/// <summary>
		/// The return value decides whether StartSetup queues AfterSetup (true) or calls
		/// OnSetupFailure (false). SetupProgress reports per-bundle progress, while per-entry
		/// progress goes to CurrentSetupProgress.
		/// </summary>
		protected virtual bool ExtractInitialBundles(string historyPath)
		{
			BundleUpdateProgress newProgress;
            newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Extracting;
            newProgress.Message = "start extracting initial bundles";
            this.SetupProgress = newProgress;

			StoragePath storage = StoragePath.Instance;
			int total = 0;
			int current = 0;
			long totalBytesToCopy = 0;
			
			// New path: a bundle zip can hold several files, so the infos tagged initial-bundle
			// are grouped by BundleName. total counts distinct bundles, and each bundle's size is
			// counted once.
			if (UseNewBundleUpdateService) {

                try
                {
                    // Reads the bundle info database that RestorePackageJson and CopyBundleInfoDb
                    // put in place during this setup.
                    List<BundleInfo> ibundleFiles = BundleInfoDB.Instance.GetBundleInfosByTags("initial-bundle");

                    Dictionary<string, List<BundleInfo>> dic = new Dictionary<string, List<BundleInfo>>();
                    foreach (BundleInfo bundleInfo in ibundleFiles)
                    {
                        if (!dic.ContainsKey(bundleInfo.BundleName))
                        {
                            dic.Add(bundleInfo.BundleName, new List<BundleInfo>());
                            total++;
                            totalBytesToCopy += Convert.ToInt64(bundleInfo.BundleSize);
                        }
                        dic[bundleInfo.BundleName].Add(bundleInfo);
                    }
                    current = 0;

                    // Recomputes the total from the first info of each group, which matches the
                    // running sum above. For example, two bundles of 10 MB and 5 MB give 15 MB to
                    // copy and a reported required space of 30 MB.
                    totalBytesToCopy = dic.Values.Sum(x => Convert.ToInt64(x[0].BundleSize));
                    this.InitialBundleRequiredSpace = totalBytesToCopy * 2;

                    // The check compares free cache space with the plain total, not the doubled
                    // figure stored in InitialBundleRequiredSpace.
                    if (DiskSpaceAvailable < totalBytesToCopy)
                    {
                        this.ExtractInitialBundlesNotEnoughSpace = true;
                        return false;
                    }


                    foreach (KeyValuePair<string, List<BundleInfo>> kvp in dic)
                    {
                        try
                        {
                            newProgress = new BundleUpdateProgress();
                            newProgress.State = BundleUpdateProgressState.Extracting;
                            newProgress.Message = "extracting initial bundles";
                            newProgress.FileName = kvp.Key;
                            newProgress.CurrentCount = ++current;
                            newProgress.TotalCount = total;
                            this.SetupProgress = newProgress;

                            // Bundles shipped in the app package are extracted now; bundles that
                            // are not shipped are queued in nbus as outdated so a later download
                            // fetches them.
                            if (PlatformFileUtilities.Instance.FileExists(kvp.Key))
                            {
								// The database connection is closed before its bundle is unzipped
								// over it, and SetupBundleInfoDb reopens it after extraction.
								if (kvp.Key.Contains("bundle_info")) {
									BundleInfoDB.Instance.CloseConnection();
								}
                                // The zip is first copied out of the app package to a temp path so
                                // ZipFile can open it as a normal file.
                                string downloadedPath = storage.GetTemporaryPath(kvp.Key);
                                PlatformFileUtilities.Instance.CopyFile(kvp.Key, downloadedPath, 1);

                                using (ZipFile zip = new ZipFile(downloadedPath))
                                {
                                    zip.BufferSize = ZipBufferSize;
                                    zip.ParallelDeflateThreshold = -1L;

                                    int entriesTotal = 0;
                                    int entriesCompleted = 0;

                                    entriesTotal = zip.Entries.Count;
                                    long uncompressedSize = 0L;
                                    long uncompressedCurrentSize = 0L;
                                    foreach (ZipEntry entry in zip.Entries)
                                    {
                                        uncompressedSize += entry.UncompressedSize;

                                    }
                                    // A failed entry is logged and skipped. The bundle is still
                                    // recorded in the nbus history afterwards.
                                    foreach (ZipEntry entry in zip.Entries)
                                    {
                                        string path = GetEntryPathInFolder(storage.StreamingAssetsPath,
                                            System.IO.Path.Combine(storage.StreamingAssetsPath, entry.FileName));

										string pathdir = Path.GetDirectoryName(path);
										if (!Directory.Exists(pathdir)) {
											Directory.CreateDirectory(pathdir);
										}

                                        try
                                        {
                                            var s = System.IO.File.Create(path);
                                            entry.Extract(s);
                                            s.Close();
                                        }
                                        catch (System.Exception ex)
                                        {
                                            UnityEngine.Debug.LogError("Exception during extract initial bundles");
                                            this.ExtractInitialBundleErrorMsg = ex.Message;
                                            UnityEngine.Debug.LogException(ex);
                                        }
                                        entriesCompleted++;
                                        uncompressedCurrentSize += entry.UncompressedSize;
                                        {
                                            this.ExtractInitialBundleProgress(entriesCompleted, entriesTotal, uncompressedCurrentSize, uncompressedSize);
                                        }
                                    }
                                }


                                if ((File.GetAttributes(downloadedPath) & FileAttributes.ReadOnly) > 0)
                                {
                                    File.SetAttributes(downloadedPath, FileAttributes.Normal);
                                }
                                File.Delete(downloadedPath);
                                if (kvp.Key.Contains("bundle_info"))
                                {
                                    // Reopens the bundle info database after its files were
                                    // replaced; the empty argument is passed as is.
                                    BundleInfoDB.Instance.SetupBundleInfoDb("");

                                }
                                // Every file of the bundle gets its md5 recorded, then the history
                                // is saved once per bundle.
                                foreach (BundleInfo bi in dic[kvp.Key])
                                {
                                    nbus.SaveToHistory(bi.FileName,bi.FileMd5);
                                }
                                nbus.SaveHistory();
                            }
                            else
                            {
                                // The last argument is passed as false; what it controls belongs
                                // to NewBundleUpdateService.
                                nbus.EnqueueBundleFile(kvp.Key, NewBundleUpdateService.BundleQueueState.Outdated, false);

                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any exception for one bundle stops the whole extraction and returns
                            // false, so the remaining bundles are left as they are.
                            UnityEngine.Debug.LogError("Exception during extract initial bundles");
                            this.ExtractInitialBundleErrorMsg = ex.Message;
                            UnityEngine.Debug.LogException(ex);
                            return false;

                        }
                    }
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                    return false;
                }


				return true;
			} else {
				// Legacy path: works through the packing list's initial bundles with the user
				// history, which it updates as each bundle is installed.
				BundleUpdateInfo bundleUpdateInfo
					 = BundleUpdateInfo.GetOrCreate (this, DefaultTag);
				BundleHistoryInfo bundleHistoryInfo
					 = BundleHistoryInfo.Get (historyPath);

				 // The list comes from the bundle info that StartSetup loaded just before.
				 List<BundleFileInfo> bfis = bundleUpdateInfo.GetInitialBundles();

				// Second history, read from the app package through FileRequestManager. It is
				// compared with the user history to spot entries that claim a download the package
				// never had.
				BundleHistoryInfo history = null;
				if (FileRequestManager.FileExists(historyPath)) {
					FileRequest request = new FileRequest();
					request.Load(historyPath);
					history = BundleHistoryInfo.Create(Encoding.UTF8.GetString(request.Data));
				}


				total = bfis.Count;
				current = 0;
				foreach (BundleFileInfo bfi in bfis) {
					try {
						newProgress = new BundleUpdateProgress();
						newProgress.State = BundleUpdateProgressState.Extracting;
						newProgress.Message = "extracting initial bundles";
						newProgress.FileName = bfi.Name;
						newProgress.CurrentCount = ++current;
						newProgress.TotalCount = total;
						this.SetupProgress = newProgress;
						
						if (PlatformFileUtilities.Instance.FileExists(bfi.Name)) {
							this.OnExtractInitialBundleFileStart(bfi);

							// A zipped bundle is copied to a temp path and unzipped into the
							// StreamingAssets root. A direct-mode bundle is copied unchanged to
							// StreamingAssets/FilePath.
							if (!bfi.DirectMode) {
								string downloadedPath = storage.GetTemporaryPath(bfi.Name);
                            	PlatformFileUtilities.Instance.CopyFile(bfi.Name, downloadedPath, 1);

								using (ZipFile zip = new ZipFile(downloadedPath)) {
									zip.BufferSize = ZipBufferSize;
									zip.ParallelDeflateThreshold = -1L;
									
									int entriesTotal = 0;
									int entriesCompleted = 0;
									
									entriesTotal = zip.Entries.Count;
									long uncompressedSize = 0L;
									long uncompressedCurrentSize = 0L;
									foreach (ZipEntry entry in zip.Entries) {
										uncompressedSize += entry.UncompressedSize;

									}
									foreach (ZipEntry entry in zip.Entries) {
										string path = GetEntryPathInFolder(storage.StreamingAssetsPath,
											storage.StreamingAssetsPath + "/" + entry.FileName);

										string pathdir = Path.GetDirectoryName(path);										
										if (!Directory.Exists(pathdir)) {
											Directory.CreateDirectory(pathdir);
										}								
										
				                    	try {
						                    var s = System.IO.File.Create(path);
                        					entry.Extract(s);

											s.Close();
										} catch (System.Exception ex) {
											ExtractInitialBundleErrorMsg = ex.Message;
											UnityEngine.Debug.LogException(ex);
										}
										  
										entriesCompleted++;
										uncompressedCurrentSize += entry.UncompressedSize;
										{
											this.ExtractInitialBundleProgress(entriesCompleted, entriesTotal, uncompressedCurrentSize, uncompressedSize);
										}
									}
								}
								

								if ( (File.GetAttributes(downloadedPath) & FileAttributes.ReadOnly) > 0) {
									File.SetAttributes(downloadedPath, FileAttributes.Normal);
								}
								File.Delete(downloadedPath);
							} else {
								// The target is built from FilePath, not Name, matching where
								// CopyFileDirectly places downloaded direct-mode bundles.
								string assetTo = storage.StreamingAssetsPath + "/" + bfi.FilePath;

								PlatformFileUtilities.Instance.CopyFile(bfi.Name, assetTo, 1);

							}
							
							// The md5 is recorded only after the copy or unzip returned without
							// throwing.
							bundleHistoryInfo.SetOrRemoveMd5(bfi.Name, bfi.Md5);
							
							this.OnExtractInitialBundleFileComplete(bfi);
						} else {
							// Package JSON has new md5 of new file 
						    // History JSON has stale xxx-zip.md5 of previous file
						    // File.Exists(bfi.Name) reports false
						    // No asset info will be dumped to memory
						    //
						    // The reason of not having xxx-zip.md5 in History stale is because during offline
						    // generation stage, the step of adding md5 xxx-zip.md5 to xxx-history JSON
						    // is skipped because 'direct mode' is on for all offline generated involved
						    // in initial bundles
							if (bundleHistoryInfo.GetMd5(bfi.Name) != bfi.Md5) {
								// If the md5 doesn't match the one we specified, remove from history file
								bundleHistoryInfo.SetOrRemoveMd5(bfi.Name, null);
							} else if (history != null && string.IsNullOrEmpty (history.GetMd5 (bfi.Name))) {
								// Even if the bundle is marked as downloaded in history
								// it doesn't mean that it is actually downloaded.
								bundleHistoryInfo.SetOrRemoveMd5(bfi.Name, null);
							}
						} 
					} catch (System.Exception ex) {


						// The first failing bundle sets an Error SetupProgress naming the file and
						// returns false; later bundles are not processed.
						newProgress = new BundleUpdateProgress();
						newProgress.State = BundleUpdateProgressState.Error;
						newProgress.Message = string.Format("error extracting initial bundle - {0}", bfi.Name);
						newProgress.FileName = bfi.Name;
						this.SetupProgress = newProgress;

						// The file name is appended so the message shows which bundle failed.
						ExtractInitialBundleErrorMsg = ex.Message+":"+bfi.Name;

						return false;
					}
				}
				return true;
			}
		}
		
		/// <summary>
		/// Reports initial-bundle extraction progress per zip entry. CurrentExtractProgress is one
		/// shared object, changed in place and then assigned to CurrentSetupProgress. FileName here
		/// is copied from CurrentProgress, the download progress property.
		/// </summary>
		private void ExtractInitialBundleProgress(int count, int total, long currentBytes, long totalBytes)
		{
			// these are the same value per bundle file
			this.CurrentExtractProgress.TotalCount = total;
			this.CurrentExtractProgress.CurrentCount = count;
			
            // A fresh object is posted first, then replaced by the shared object a few lines
            // below, so readers can see either one.
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Extracting;
            newProgress.FileName = this.CurrentProgress.FileName;
            newProgress.CurrentCount = count;
            newProgress.CurrentSize = currentBytes;
            this.CurrentSetupProgress = newProgress;

			// these are progress per bundle file
			this.CurrentExtractProgress.State = BundleUpdateProgressState.Extracting;
			// Copies the file name from the object posted just above.
			this.CurrentExtractProgress.FileName = this.CurrentSetupProgress.FileName;
			this.CurrentExtractProgress.TotalSize = totalBytes;
			this.CurrentExtractProgress.CurrentSize = currentBytes;
			this.CurrentSetupProgress = this.CurrentExtractProgress;

			// Optional slowdown after each entry; zero or less skips the sleep.
			if (BundleUpdateService.ExtractTimeout > 0) {
				Thread.Sleep( ExtractTimeout );
			}
		}

		private void ExtractInitialBundleProgress(object sender,
			Ionic.Zip.ExtractProgressEventArgs e)
		{
			// these are the same value per bundle file
			if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry
				|| e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry) {
				this.CurrentExtractProgress.TotalCount = e.EntriesTotal;
				this.CurrentExtractProgress.CurrentCount = e.EntriesExtracted;				
			}
			
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Extracting;
            newProgress.FileName = this.CurrentProgress.FileName;
            newProgress.CurrentCount = e.EntriesExtracted;
            newProgress.CurrentSize = e.BytesTransferred;
            this.CurrentSetupProgress = newProgress;

			// these are progress per bundle file
			this.CurrentExtractProgress.State = BundleUpdateProgressState.Extracting;
			this.CurrentExtractProgress.FileName = this.CurrentSetupProgress.FileName;
			this.CurrentExtractProgress.TotalSize = e.TotalBytesToTransfer;
			this.CurrentExtractProgress.CurrentSize = e.BytesTransferred;
			this.CurrentSetupProgress = this.CurrentExtractProgress;

			if (BundleUpdateService.ExtractTimeout > 0) {
				Thread.Sleep( ExtractTimeout );
			}
		}
		
        /// <summary>
        /// Writes the build version under the same preference key that GetLastAppVersion reads, and
        /// saves at once so the value survives an app exit.
        /// </summary>
        private void UpdateLastAppVersion()
        {
			Preferences.Instance.SetString("bus_last_app_version", this.ApplicationBuildVersion);
			Preferences.Instance.Save();
        }
        #endregion

        #region Static Constructor and Information Collector
        /// <summary>
        /// Builds a new web service of the given type on every call. It is used only when no cached
        /// instance matches, because an existing instance keeps the web service it was created
        /// with.
        /// </summary>
        public static TBundleUpdateService GetOrCreate<TBundleUpdateService, TUpdateServiceWebService>(CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true)
                where TBundleUpdateService : BundleUpdateService, new()
                where TUpdateServiceWebService : IUpdateServiceWebService, new()
        {
            // Requires a public parameterless constructor on the web service type through the
            // new() constraint.
            IUpdateServiceWebService UpdateServiceWebService = new TUpdateServiceWebService();
            return GetOrCreate<TBundleUpdateService>(UpdateServiceWebService, settings, bundleName, autoSetup);
        }

		/// <summary>
		/// Throws BundleUpdateServiceException for an empty name; otherwise wraps the name in a
		/// GeneralBundleUpdateServiceWebService that uses the settings' request method.
		/// </summary>
		public static TBundleUpdateService GetOrCreate<TBundleUpdateService>(string UpdateServiceDmName, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true)
				where TBundleUpdateService : BundleUpdateService, new()
		{
			if (string.IsNullOrEmpty(UpdateServiceDmName)) {
				throw new BundleUpdateServiceException("UpdateServiceDmName is empty");
			}

			IUpdateServiceWebService UpdateServiceWebService = new GeneralBundleUpdateServiceWebService(
				UpdateServiceDmName,
				settings.RequestMethod
			);
			return GetOrCreate<TBundleUpdateService>(UpdateServiceWebService, settings, bundleName, autoSetup);
		}

		/// <summary>
		/// settings is read directly here, so it must be non-null. The cache key joins the web
		/// service name or type, the image multiplier, platform, texture quality, version hash and
		/// bundle name. For example "svc,2x,&lt;platform&gt;,hd,abc,default": any difference, even
		/// in the version hash, gives a separate instance.
		/// </summary>
		public static TBundleUpdateService GetOrCreate<TBundleUpdateService>(IUpdateServiceWebService updateServiceWS, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true)
				where TBundleUpdateService : BundleUpdateService, new()
		{
			if (string.IsNullOrEmpty(bundleName)) {
				bundleName = DefaultBundleName;
			}
			
			string updateServiceID =
				 String.Join(",", new string[]
				{
					(updateServiceWS is GeneralBundleUpdateServiceWebService) ? 
						((GeneralBundleUpdateServiceWebService)updateServiceWS).UpdateServiceDmName : updateServiceWS.GetType().ToString(),
					string.Format("{0}x", (int)settings.ImageQuality),
					settings.Platform.ToString(),
					settings.TextureQuality.ToString(),
					(!string.IsNullOrEmpty(settings.VersionHash)) ? settings.VersionHash : string.Empty,
					(!string.IsNullOrEmpty(bundleName)) ? bundleName : string.Empty
				});
			
			Type thisType = typeof(TBundleUpdateService);

			Dictionary<string, BundleUpdateService> _updateServices;
			if (!_bundleUpdateServices.TryGetValue(thisType, out _updateServices)) {
				// The first request for a service type creates its inner dictionary.
				_bundleUpdateServices[thisType] = _updateServices
						= new Dictionary<string, BundleUpdateService>();
			}

            BundleUpdateService updateService;
			if (!_updateServices.TryGetValue(updateServiceID, out updateService)) {
                // Init runs only for a new instance. A cached instance ignores the web service and
                // settings passed to this call.
                _updateServices[updateServiceID] = updateService
						= new TBundleUpdateService();
				updateService.Init(updateServiceWS, settings, bundleName);
			}

			if (autoSetup) {
				// Runs the synchronous Setup on the caller's thread. An instance that was already
				// set up, or whose setup already started, returns at once.
				updateService.Setup();
			}

			return (TBundleUpdateService)updateService;
		}

		/// <summary>
		/// Generic form of Reset (Type).
		/// </summary>
		public static void Reset<TBundleUpdateService>()
				where TBundleUpdateService : BundleUpdateService, new()
		{
			Reset (typeof (TBundleUpdateService));
		}

		/// <summary>
		/// Forgets all cached instances of a type without disposing them and without touching
		/// files; the next GetOrCreate builds new ones.
		/// </summary>
		public static void Reset (Type type) 
		{

			Dictionary<string, BundleUpdateService> _updateServices;
			if (_bundleUpdateServices.TryGetValue(type, out _updateServices)) {
				_updateServices.Clear();
				_bundleUpdateServices.Remove(type);
			}
		}

		/// <summary>
		/// Unlike Reset, deletes each instance's package JSON copies through ResetStatus and
		/// disposes the instance before removing the type from the registry.
		/// </summary>
		public static void ClearHistory<TBundleUpdateService>()
				where TBundleUpdateService : BundleUpdateService, new()
		{
			Type thisType = typeof(TBundleUpdateService);

			Dictionary<string, BundleUpdateService> _updateServices;
			if (_bundleUpdateServices.TryGetValue(thisType, out _updateServices)) {
				// ResetStatus runs before Dispose because it still needs this instance's settings
				// to build the paths.
				foreach (BundleUpdateService updateService in _updateServices.Values) {
					updateService.ResetStatus();
					updateService.Dispose();
				}
				_updateServices.Clear();
				_bundleUpdateServices.Remove(thisType);
			}
		}

		/// <summary>
		/// Deletes the cache, streaming and user package JSON and the cache and streaming history.
		/// The user history file is kept, as in CleanupBundlePackageJson.
		/// </summary>
		public virtual void ResetStatus()
		{
			StoragePath storage = StoragePath.Instance;
			string packagePath = this.GetPackagePath(DefaultTag);
			string userPackagePath = storage.GetSecureDocumentPath(packagePath);
			string historyPath = this.GetHistoryPath(DefaultTag);

			this.CleanupBundlePackageJson(packagePath, historyPath, userPackagePath);
		}

        #endregion

        /// <summary>
        /// Holds the latest web request from GetBaseUrl or check-for-update; each new request
        /// replaces it.
        /// </summary>
        public EvdaFen.Net.Datamodel.DataModelRequest CurrentRequest { get; private set; }

        #region Setup Method
        /// <summary>
        /// Cached download base URL; once set, GetBaseUrl returns it without further requests.
        /// </summary>
        private string BaseUrl = null;
        /// <summary>
        /// Set while a base-URL request is in flight so that concurrent callers do not send a
        /// second one; the success and error callbacks both clear it.
        /// </summary>
        private bool IsFetchingBaseUrl = false;
        /// <summary>
        /// Returns the cached URL, then the one from the legacy bundle info, and otherwise asks the
        /// server, when online. Off the main thread it polls every 1 ms until the request finishes.
        /// On the main thread it does not wait, so the first call returns before the response
        /// arrives. DownloadEachBundle throws when the result is empty.
        /// </summary>
        public string GetBaseUrl()
        {
            if (string.IsNullOrEmpty(this.BaseUrl)) {

                // Reads the legacy bundle info even when the new path is active.
                BundleUpdateInfo bus = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
                if (bus != null && !String.IsNullOrEmpty(bus.BaseUrl))
                {
                    this.BaseUrl = bus.BaseUrl;
                }
                else if (this.IsInternetConnectionAvailable)
                {
                    // A second caller arriving while a fetch runs skips the request and only waits
                    // below.
                    if (!this.IsFetchingBaseUrl)
                    {
                        this.IsFetchingBaseUrl = true;
                        string checkVersion;
                        // With IgnoreMinorVersion only major.minor is sent: for example "1.2.3"
                        // becomes "1.2".
                        if (_settings.IgnoreMinorVersion)
                        {
                            IList<int> version = ApplicationDetails.GetApplicationVersion(this.ApplicationVersion);
                            checkVersion = String.Format("{0}.{1}", version[0], version[1]);
                        }
                        else
                        {
                            checkVersion = this.ApplicationVersion;
                        }

                        // Same latest-version query as check-for-update, sent with the configured
                        // version hash; the null and true arguments are passed through unchanged.
                        this.CurrentRequest = this.WebService.ActionLatestVersion(checkVersion,
                            _settings.Platform.ToString(),
                            _settings.TextureQuality.ToString(),
                            String.Format("{0}x", (int)_settings.ImageQuality),
                            null,
                            _settings.VersionHash,
                            true,
                            delegate (JsonResponse jsonResponse, DataModelRequest jsonModelRequest)
                            {
                                // The local version hash comes from GetVersionHash, which reads
                                // nbus or the legacy bundle info.
                                string myVersionHash = GetVersionHash();

                                BundleUpdateProgress newProgress;
                                newProgress = new BundleUpdateProgress();
                                newProgress.State = BundleUpdateProgressState.Checking;
                                newProgress.Message = "Quick check: request came back!";
                                CheckForUpdateProgress = newProgress;

                                if (jsonResponse != null &&
                                        jsonResponse.GetData("data") != null)
                                {
                                    Hashtable data = jsonResponse.GetData("data") as Hashtable;

                                    if (data != null && 
                                        data.ContainsKey ("base_url"))
                                    {
                                        if (data.ContainsKey ("version_hash")) {
                                            UnityEngine.Debug.LogError ("Server version hash:" + data["version_hash"]);
                                            UnityEngine.Debug.LogError ("App version hash:" + myVersionHash);
                                        }
                                        // The server's base URL contains the server's version
                                        // hash, which is swapped for the local hash so downloads
                                        // match the installed packing list. For example,
                                        // "cdn/abc/" with server hash "abc" and local hash "def"
                                        // becomes "cdn/def/".
                                        string newBaseUrl = data["base_url"].ToString ();
                                        // Without a version_hash in the response, the base URL is
                                        // used unchanged.
                                        if (data.ContainsKey("version_hash")) {
                                            string serverVersionHash = data["version_hash"].ToString();
                                            newBaseUrl = newBaseUrl.Replace (serverVersionHash, myVersionHash);
                                        }

                                        this.BaseUrl = newBaseUrl;

                                        UnityEngine.Debug.LogError ("My Current version hash:" + _settings.VersionHash);
                                        UnityEngine.Debug.LogError ("Setting base URL:" + this.BaseUrl);
                                    }
                                }

                                // Cleared after BaseUrl is set, so a waiting thread sees either a
                                // URL or the end of the fetch.
                                IsFetchingBaseUrl = false;
                            }
                        );
                        // On error only the flag is cleared. Waiting callers then stop with an
                        // empty URL, and DownloadEachBundle throws BundleUpdateServiceException.
                        this.CurrentRequest.ErrorHandler = delegate (Exception[] exceptions)
                        {
                            IsFetchingBaseUrl = false;
                        };

                        this.CurrentRequest.Priority(DataModelRequest.RequestPriority.High).Commit();
                    }

                    // if BaseUrl is not set yet, block the calling thread
                    if (!ThreadService.IsMainThread) {
                        // Stops when the fetch ends or a URL arrives. A failed request leaves
                        // BaseUrl empty.
                        while (IsFetchingBaseUrl && string.IsNullOrEmpty(this.BaseUrl)) {
                            Thread.Sleep(1);
                        }
                    } else {
                        UnityEngine.Debug.LogError("Disabling while in main thread!!!!!!");
                    }

                    // Stores the fetched URL in the legacy bundle info so later instances can find
                    // it there first.
                    bus.BaseUrl = BaseUrl;
                }
            }

            return this.BaseUrl;
        }	// GetBaseUrl()

        //
        // Internet connection
        //
        protected bool IsInternetConnectionTested
        {
            get {
                return HttpRequest.IsInternetConnectionTested;
            }
        }
        protected bool IsInternetConnectionAvailable
        {
            get {
                return HttpRequest.IsInternetConnectionAvailable;
            }
        }

        /// <summary>
        /// Starts check-for-update only after setup has started, has finished and no check has
        /// completed yet. Each refusal logs a warning and returns. The actual work runs as a
        /// coroutine enqueued on the main thread.
        /// </summary>
        public virtual void CheckForUpdate()
        {
            // Both setup guards are needed: setup can have started without finishing, or never
            // started at all.
            if (!this.IsSetupStarted) {
                Debug.LogWarning("cannot start check-for-update, set-up process not started?");
                return;
            }
            if (!this.IsSetupComplete) {
                Debug.LogWarning("cannot start check-for-update, set-up process is still running?");
                return;
            }
            if (this.IsCheckForUpdateComplete) {
                Debug.LogWarning("cannot start check-for-update, check-for-update has completed before?");
                return;
            }

            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Checking;
            newProgress.Message = "check for update";
            this.CheckForUpdateProgress = newProgress;

            OnCheckForUpdateStart();

            // Enqueued rather than run here, so the coroutine always starts on the main thread
            // even when CheckForUpdate is called elsewhere.
            UIThreadDispatcher.Instance.EnqueueOnMainThread(this.CheckForUpdateEnumerator());
        }

        /// <summary>
        /// Waits up to CheckForUpdateTimeout seconds for a connection, yielding once per frame.
        /// With a connection and no BundleUpdateInfo it sends a request whose callback hands the
        /// response to a worker-thread handler. When BundleUpdateInfo already exists it takes the
        /// invalid-response route.
        /// </summary>
        protected IEnumerator CheckForUpdateEnumerator()
        {
            DateTime start = DateTime.Now;
            TimeSpan TimeOut = new TimeSpan(0, 0, CheckForUpdateTimeout);
            // For example, with the default of 30 the loop gives up about 30 seconds after start
            // if no connection appears.
            while (!this.IsInternetConnectionAvailable
                    && DateTime.Now - start < TimeOut) {
                yield return new WaitForEndOfFrame();
            }
            // Ends the coroutine with the no-internet error on CheckForUpdateProgress and the
            // failure hook; no request is sent.
            if (!this.IsInternetConnectionAvailable) {
                this.ErrorCompleteWithNoInternetConnection();
                this.OnCheckForUpdateFailure();
                yield break;
            }
            // The request is sent only while no legacy bundle info has been assigned. The same
            // test holds on the new path, where the handlers leave this field null.
            if (this.BundleUpdateInfo == null) {
                string checkVersion;
                if (_settings.IgnoreMinorVersion) {
                    IList<int> version = ApplicationDetails.GetApplicationVersion(this.ApplicationVersion);
                    checkVersion = String.Format("{0}.{1}", version[0], version[1]);
                } else {
                    checkVersion = this.ApplicationVersion;
                }

				// New path: the response's version hash is compared with the local one. A
				// differing hash passes the whole response and the bundle_info_db location to
				// CheckForUpdateHandlerNew; an equal hash passes only the location with noUpdate
				// set.
				if (UseNewBundleUpdateService) {
					this.CurrentRequest = this.WebService.ActionLatestVersion1(checkVersion,
   				     _settings.Platform.ToString(),
						 _settings.TextureQuality.ToString(),
                                String.Format("{0}x", (int)_settings.ImageQuality),
                                null,
					     _settings.VersionHash,
					     true,
					     delegate(JsonResponse jsonResponse, DataModelRequest jsonModelRequest)
					{
						BundleUpdateProgress newProgress;
					    newProgress = new BundleUpdateProgress();
					    newProgress.State = BundleUpdateProgressState.Checking;
					    newProgress.Message = "Quick check: request came back!";
					    this.CheckForUpdateProgress = newProgress;

						if (jsonResponse != null &&
						    jsonResponse.GetData("data") != null)
						{
							
							Hashtable data = jsonResponse.GetData("data") as Hashtable;
							// Server configs, when present as a table, replace the stored
							// BundleUpdateServiceConfiguration and are saved at once.
							if (data != null && data.ContainsKey("configs") && data["configs"] is Hashtable) {
								BundleUpdateServiceConfiguration.Instance.Data = data["configs"] as Hashtable;
								BundleUpdateServiceConfiguration.Instance.Save();
							}
							
							
							// A missing hash is handled below as an invalid response.
							string lastestVersionHash = data != null
									&& data.ContainsKey("version_hash")
										? data["version_hash"].ToString()
										: null;
		
						    string curVersion = this.GetVersionHash();
		
						    string baseUrl = data != null
						        && data.ContainsKey("base_url")
						            ? data["base_url"].ToString() : null;

						    string bundleInfoDb = data != null
						        && data.ContainsKey("bundle_info_db")
						            ? data["bundle_info_db"].ToString() : null;

							// Set before the branch, so every valid data response moves PLState to
							// STATE_DOWNLOADING, including the invalid-hash case.
							PLState = PackingListState.STATE_DOWNLOADING;
							
						    // A response without a version hash is treated as invalid, which
						    // reaches CheckForUpdateHandler with no packing list.
						    if (string.IsNullOrEmpty(lastestVersionHash))
						    {
						        this.CheckForUpdateInvalidResponse(false);
						    }
						    else if (lastestVersionHash != curVersion) {
								if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
									ParallelBundleUpdateServiceThreadManager.StartThread(
									    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
									    delegate()
									    {
												this.CheckForUpdateHandlerNew(jsonResponse, bundleInfoDb, false);
									    },
									    Amib.Threading.WorkItemPriority.Lowest
									);
								} else {
									ThreadService.StartThread (
									    string.Format("Thread of {0}", this),
										delegate () {
											this.CheckForUpdateHandlerNew(jsonResponse, bundleInfoDb, false);
										},
										EvdaFen.Threading.WorkItemPriority.Lowest
									);
								}
							}
							else {
								// Same hash: the server's packing list is not applied, and only
								// the database location is passed on.
								if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
									ParallelBundleUpdateServiceThreadManager.StartThread(
									    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
									    delegate()
									    {
												this.CheckForUpdateHandlerNew(null, bundleInfoDb, true);
									    },
									    Amib.Threading.WorkItemPriority.Lowest
									);
								} else {
									ThreadService.StartThread (
									    string.Format("Thread of {0}", this),
										delegate () {
											this.CheckForUpdateHandlerNew(null, bundleInfoDb, true);
										},
										EvdaFen.Threading.WorkItemPriority.Lowest
									);
								}
							}
						} else {
						    this.CheckForUpdateInvalidResponse(false);
						}
					}
					);
				} else {
			    // Legacy path. A response that already lists files is processed directly. A
			    // response without files but with a newer hash triggers a second request for the
			    // full list under that hash. A response with no files and the same hash is
			    // processed as it is.
			    this.CurrentRequest = this.WebService.ActionLatestVersion(checkVersion,
					_settings.Platform.ToString(),
					_settings.TextureQuality.ToString(),
                            String.Format("{0}x", (int)_settings.ImageQuality),
                            null,
					_settings.VersionHash,
					true,
					delegate(JsonResponse jsonResponse, DataModelRequest jsonModelRequest)
					{
						BundleUpdateProgress newProgress;
					    newProgress = new BundleUpdateProgress();
					    newProgress.State = BundleUpdateProgressState.Checking;
					    newProgress.Message = "Quick check: request came back!";
					    this.CheckForUpdateProgress = newProgress;

						if (jsonResponse != null &&
						    jsonResponse.GetData("data") != null)
						{
							
							Hashtable data = jsonResponse.GetData("data") as Hashtable;
							if (data != null && data.ContainsKey("configs") && data["configs"] is Hashtable) {
								BundleUpdateServiceConfiguration.Instance.Data = data["configs"] as Hashtable;
								BundleUpdateServiceConfiguration.Instance.Save();
							}
							
							
							string lastestVersionHash = data != null
									&& data.ContainsKey("version_hash")
										? data["version_hash"].ToString()
										: null;
							
							// "files" marks a response that carries the full packing list.
							ArrayList bundles = (data != null
									&& data.ContainsKey("files"))
										? data["files"] as ArrayList
										: null;
		
						    string curVersion = this.GetVersionHash();
		
						    string baseUrl = data != null
						        && data.ContainsKey("base_url")
						            ? data["base_url"].ToString() : null;

							PLState = PackingListState.STATE_DOWNLOADING;
							
						    // The hash test comes before the files test, so a response with files
						    // but no hash is still treated as invalid.
						    if (string.IsNullOrEmpty(lastestVersionHash))
						    {
						        this.CheckForUpdateInvalidResponse(false);
						    }
						    else if (bundles != null) {

								if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
									ParallelBundleUpdateServiceThreadManager.StartThread(
									    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
									    delegate()
									    {
												this.CheckForUpdateHandler(jsonResponse, jsonModelRequest);
									    },
									    Amib.Threading.WorkItemPriority.Lowest
									);
								} else {
									ThreadService.StartThread (
									    string.Format("Thread of {0}", this),
										delegate () {
											this.CheckForUpdateHandler (jsonResponse, jsonModelRequest);
										},
										EvdaFen.Threading.WorkItemPriority.Lowest
									);
								}
						    }
							else {
								// Without a file list, the second request is needed only when the
								// server hash differs from the local one.
								if (lastestVersionHash != curVersion) {
									//Get PackingList from second request
								    EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate() {
										// Sent with the server's latest hash instead of the
										// configured one, and with false as the boolean argument.
										// The request is built and committed from the main thread
										// through the dispatcher.
										this.CurrentRequest = this.WebService.ActionLatestVersion(checkVersion,
   										_settings.Platform.ToString(),
										_settings.TextureQuality.ToString(),
                                        String.Format("{0}x", (int)_settings.ImageQuality),
                                        null,
										lastestVersionHash,
										false,
										delegate(JsonResponse jsonResponse2, DataModelRequest jsonModelRequest2)
										{
											BundleUpdateProgress newProgress2;
										    newProgress2 = new BundleUpdateProgress();
										    newProgress2.State = BundleUpdateProgressState.Checking;
										    newProgress2.Message = "Full check request came back!";
										    this.CheckForUpdateProgress = newProgress2;
											
											if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
												ParallelBundleUpdateServiceThreadManager.StartThread(
												    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
												    delegate()
												    {
															this.CheckForUpdateHandler(jsonResponse2, jsonModelRequest2);
												    },
												    Amib.Threading.WorkItemPriority.Lowest
												);
											} else {
												ThreadService.StartThread (
												    string.Format("Thread of {0}", this),
													delegate () {
														this.CheckForUpdateHandler (jsonResponse2, jsonModelRequest2);
													},
													EvdaFen.Threading.WorkItemPriority.Lowest
												);
											}
										}
										);
										// The second request gets its own error handler, because
										// the one set below belongs to the first request object.
										this.CurrentRequest.ErrorHandler = delegate(Exception[] exceptions) {
											this.CheckForUpdateExceptionHandler (exceptions);
									    };
										
								        BundleUpdateProgress newProgress3;
								        newProgress3 = new BundleUpdateProgress();
								        newProgress3.State = BundleUpdateProgressState.Checking;
								        newProgress3.Message = "Full check: Connecting to server";
								        this.CheckForUpdateProgress = newProgress3;
				
									    this.CurrentRequest.Priority(DataModelRequest.RequestPriority.High).Commit();

									} );
								}
								else {

									if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
										ParallelBundleUpdateServiceThreadManager.StartThread(
										    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
										    delegate()
										    {
													this.CheckForUpdateHandler(jsonResponse, jsonModelRequest);
										    },
										    Amib.Threading.WorkItemPriority.Lowest
										);
									} else {
										ThreadService.StartThread (
										    string.Format("Thread of {0}", this),
											delegate () {
												this.CheckForUpdateHandler (jsonResponse, jsonModelRequest);
											},
											EvdaFen.Threading.WorkItemPriority.Lowest
										);
									}
								}
							}							
						} else {
						    this.CheckForUpdateInvalidResponse(false);
						}
					}
					);
			    }
				// The error handler is attached before Commit, so a failure reported during commit
				// still reaches CheckForUpdateExceptionHandler.
				this.CurrentRequest.ErrorHandler = delegate(Exception[] exceptions) {
					this.CheckForUpdateExceptionHandler (exceptions);
			    };
				
		        BundleUpdateProgress newProgress4;
		        newProgress4 = new BundleUpdateProgress();
		        newProgress4.State = BundleUpdateProgressState.Checking;
		        newProgress4.Message = "Quick check: Connecting to server";
		        this.CheckForUpdateProgress = newProgress4;

			    // Commit sends the request at high priority; the response callbacks above run when
			    // it returns.
			    this.CurrentRequest.Priority(DataModelRequest.RequestPriority.High).Commit();
			}
			else {
				// A second check on an instance that already has bundle info goes through the
				// invalid-response route. There CheckForUpdateHandler finds no packing list but
				// valid bundle info and ends in CheckComplete.
				UnityEngine.Debug.LogError("Current info not null!!!");
				this.CheckForUpdateInvalidResponse(false);
			}
        }

        /// <summary>
        /// Hands a null packing list to CheckForUpdateHandler on a worker thread. With noUpdate
        /// false that posts a "packing list is empty" error first. On the legacy path it then falls
        /// back to the bundle info loaded from disk and completes if that info is valid.
        /// </summary>
        protected void CheckForUpdateInvalidResponse(bool noUpdate = false)
        {
			if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
				ParallelBundleUpdateServiceThreadManager.StartThread(
				    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
				    delegate()
					{
                    this.CheckForUpdateHandler(null, noUpdate);
				    },
				    Amib.Threading.WorkItemPriority.Lowest
				);
			} else {
				ThreadService.StartThread (
				    string.Format("Thread of {0}", this),
					delegate () {
						this.CheckForUpdateHandler(null, noUpdate);
					},
					EvdaFen.Threading.WorkItemPriority.Lowest
				);
			}
        }

        /// <summary>
        /// Queues CheckForUpdateHandler with a null packing list on a worker thread, then logs the
        /// exceptions and a stack trace, posts the processing error and calls the failure hook. The
        /// queued handler runs apart from this error reporting and can post its own states later.
        /// </summary>
        protected void CheckForUpdateExceptionHandler(params Exception[] exceptions)
        {
						
			// Uses the same thread choice as the other handlers: the parallel manager when it
			// exists, ThreadService otherwise.
			if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
				ParallelBundleUpdateServiceThreadManager.StartThread(
				    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
				    delegate()
					{
                    this.CheckForUpdateHandler(null);
				    },
				    Amib.Threading.WorkItemPriority.Lowest
				);
			} else {
				ThreadService.StartThread (
				    string.Format("Thread of {0}", this),
					delegate () {
						this.CheckForUpdateHandler(null);
					},
					EvdaFen.Threading.WorkItemPriority.Lowest
				);
			}
			
            UnityEngine.Debug.Log("Check for Update Exception Handler!!!!");

            UnityEngine.Debug.Log("Stack:" + StackTraceUtility.ExtractStackTrace());

            if (exceptions != null)
            {
                if (exceptions.Length > 0)
                {
                    foreach (Exception ex in exceptions)
                    {
                        Debug.LogError(ex.ToString());
                    }
                }
            }

            // This error is written to CheckForUpdateProgress, the same property the queued
            // handler updates.
            this.ErrorCompleteWithProcessingBundleData();

            this.OnCheckForUpdateFailure();
        }

        /// <summary>
        /// Passes the response's JSON data to the Hashtable handler. jsonResponse must be non-null,
        /// because GetJsonData is called on it directly.
        /// </summary>
        protected void CheckForUpdateHandler(JsonResponse jsonResponse, DataModelRequest jsonModelRequest)
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Checking;
            newProgress.Message = "processing response from server";
            this.CheckForUpdateProgress = newProgress;

            // The request argument is not used beyond this point.
            this.CheckForUpdateHandler(jsonResponse.GetJsonData());
        }

		/// <summary>
		/// New-path handler. A response, when given, becomes nbus's packing list. With a database
		/// location and an update needed, nbus applies the database and the callback decides
		/// between CheckComplete and failure. With noUpdate set it completes at once. With no
		/// location and an update needed it only posts an Error.
		/// </summary>
		protected void CheckForUpdateHandlerNew(JsonResponse jsonResponse,string bundleInfoDbPath, bool noUpdate = false)
		{
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Verifying;
            newProgress.Message = "verifying received data";
            this.CheckForUpdateProgress = newProgress;
			
			// A null response comes from the unchanged-hash branch, so the packing list already in
			// nbus is kept.
			if ( jsonResponse!=null) {
				nbus.SetPackingList_1(jsonResponse.GetJsonData(), true);
			}
			// The location comes from the response's bundle_info_db field and is null when the
			// server omitted it.
			if (bundleInfoDbPath!=null) {
				newProgress = new BundleUpdateProgress();
	            newProgress.State = BundleUpdateProgressState.Verifying;
	            newProgress.Message = "processing packing list";
	            this.CheckForUpdateProgress = newProgress;

	            try {
	                // The database is fetched only when the hash changed; otherwise the local
	                // database stays current.
	                if (!noUpdate)
	                {
	                    nbus.SetBundleInfoDb(bundleInfoDbPath, delegate(bool success) {
	                        if (!success)
	                        {
	                            this.ErrorCompleteWithInvalidBundleData();
	                            this.OnCheckForUpdateFailure();
	                        }
	                        else
	                        {
	                            this.CheckComplete();
	                        }
	                    });
	                }
	                else {
	                    this.CheckComplete();
	                }
	            }
	            catch (Exception ex)
	            {
	            	CheckForUpdateExceptionHandler(ex);
	            }

				
			}
			else if (!noUpdate){
	            // The error ends the check here: neither CheckComplete nor OnCheckForUpdateFailure
	            // is called on this branch.
	            newProgress = new BundleUpdateProgress();
	            newProgress.State = BundleUpdateProgressState.Error;
	            newProgress.Message = "packing list is empty";
	            this.CheckForUpdateProgress = newProgress;
			}
		}
		
        /// <summary>
        /// Applies a packing list and completes the check. The new path fails unless nbus holds a
        /// valid list with at least one bundle. The legacy path fails only when an assigned
        /// BundleUpdateInfo is invalid. With no list given, it loads the bundle info from disk and
        /// completes.
        /// </summary>
        protected void CheckForUpdateHandler(Hashtable packingList, bool noUpdate = false)
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Verifying;
            newProgress.Message = "verifying received data";
            this.CheckForUpdateProgress = newProgress;

            // A decoding exception goes to CheckForUpdateExceptionHandler, and the validation
            // below still runs afterwards.
            if (packingList != null)
            {
                newProgress = new BundleUpdateProgress();
                newProgress.State = BundleUpdateProgressState.Verifying;
                newProgress.Message = "processing packing list";
                this.CheckForUpdateProgress = newProgress;


                try {
					if (UseNewBundleUpdateService) {
						
						nbus.SetPackingList(packingList, true);
						
					}
					else {
                        this.BundleUpdateInfo = BundleUpdateInfo.GetOrCreate(this, packingList, DefaultTag);
					}
	            }
	            catch (Exception ex)
	            {
	            	CheckForUpdateExceptionHandler(ex);
	            }
            }
            else if (!noUpdate)
            {
                newProgress = new BundleUpdateProgress();
                newProgress.State = BundleUpdateProgressState.Error;
                newProgress.Message = "packing list is empty";
                this.CheckForUpdateProgress = newProgress;
            }

			// New path: validity is judged from nbus alone, whether or not a packing list arrived
			// in this call.
			if (UseNewBundleUpdateService) {
				if (!nbus.IsPackingListValid || nbus.BundleInfoList.Count == 0) {
					this.ErrorCompleteWithInvalidBundleData();
					this.OnCheckForUpdateFailure();	
					return;
				}
				this.CheckComplete();
				
				return;		
			}

            // An invalid assigned packing list fails the check; an unassigned one falls through to
            // the on-disk bundle info.
            if (this.BundleUpdateInfo != null && !this.BundleUpdateInfo.IsValid)
            {
                this.ErrorCompleteWithInvalidBundleData();
                this.OnCheckForUpdateFailure();
                return;
            }

            // Without a fresh packing list, the bundle info from disk becomes the current one,
            // which stops later checks from sending new requests.
            if (this.BundleUpdateInfo == null) {
                this.BundleUpdateInfo = BundleUpdateInfo.GetOrCreate(this, DefaultTag);
            }

            this.CheckComplete();
        }
        #endregion

        #region Download Bundle Method
        /// <summary>
        /// Guards against starting two downloads at once. Set in DownloadBundle and cleared when
        /// the list is empty or when ProcessBundles finishes or fails.
        /// </summary>
        protected bool IsDownloading;
        /// <summary>
        /// Sum and count of the bundles in the current download list, set by
        /// ComputeCompletedSizeAndCount.
        /// </summary>
        private long totalSizeToDownload;
        private int totalBundlesToDownload;

        /// <summary>
        /// Checks the connection, refuses a second concurrent run, fills _downloadList through the
        /// callback, then either reports completion at once or starts ProcessBundles on a worker
        /// thread. The callback runs on the caller's thread.
        /// </summary>
        protected void DownloadBundle(Action GatherDownloadListAndBundleHistory)
        {
            // The no-internet error goes to CheckForUpdateProgress and IsDownloading is left
            // unchanged.
            if (!this.IsInternetConnectionAvailable) {
                this.ErrorCompleteWithNoInternetConnection();
                return;
            }

            // A second call while a download runs throws instead of queueing.
            if (this.IsDownloading) {
                throw new BundleUpdateServiceException("Cannot start another download!");
            }
            this.IsDownloading = true;

            // Must leave _downloadList non-null, because its Count is read right after.
            GatherDownloadListAndBundleHistory();

            // An empty list means every bundle is current, so completion is reported without
            // starting a thread.
            if (_downloadList.Count == 0) {
                this.UpdateCompleteWithNoDownloadNeeded();
                this.IsDownloading = false;
            } else {
                // Sets the starting counters so progress continues from the bundles already
                // installed instead of from zero.
                this.ComputeCompletedSizeAndCount();
				
				SimpleBundleProgress spb;
				spb = new BundleUpdateService.SimpleBundleProgress();
				if (this.ProgressDelegate != null) {
					spb.CurrentCount = 0;
					spb.TotalCount = _downloadList.Count;
					this.ProgressDelegate(spb);
				}

				// The same thread choice as setup and check: the parallel manager's Main channel
				// when it exists, ThreadService otherwise.
				if (ParallelBundleUpdateServiceThreadManager.IsInstantiated) {
					ParallelBundleUpdateServiceThreadManager.StartThread(
					    ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main,
					    delegate()
						{
						this.ProcessBundles();
					    },
					    Amib.Threading.WorkItemPriority.Lowest
					);
				} else {
					ThreadService.StartThread (
					    string.Format("Thread of {0}", this),
						delegate () {
							this.ProcessBundles();
						},
						EvdaFen.Threading.WorkItemPriority.Lowest
					);
				}
            }
        }

		/// <summary>
		/// Legacy only: the download list comes from BundleUpdateInfo compared with the cached
		/// history, so BundleUpdateInfo must be assigned by check-for-update first. Null or empty
		/// tags are passed through unchanged.
		/// </summary>
		protected void GetDownloadListAndBundleHistory(params string[] tags)
		{
			this._downloadList = this.BundleUpdateInfo.GetDownloadList(
					this.BundleHistoryInfo, tags);

			BundleUpdateProgress newProgress = new BundleUpdateProgress();
			newProgress.State = BundleUpdateProgressState.Verifying;
			newProgress.TotalCount = this.BundleUpdateInfo.Count;
			newProgress.TotalSize = this.BundleUpdateInfo.Size;
			newProgress.FilesToProcess = this._downloadList.Count;
			// Verifying is not one of the states CurrentProgress forwards, so OverallProgress is
			// assigned explicitly on the next line.
			this.CurrentProgress = newProgress;
			this.OverallProgress = this.CurrentProgress;
		}

		/// <summary>
		/// Reports UpdateComplete with the full bundle-set totals; the current counts are left at
		/// their defaults.
		/// </summary>
		protected void UpdateCompleteWithNoDownloadNeeded()
        {
            int count = this.BundleUpdateInfo.Count;
            long size = this.BundleUpdateInfo.Size;
            BundleUpdateProgress newProgress;
            newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.UpdateComplete;
            newProgress.TotalCount = count;
            newProgress.TotalSize = size;
            this.CurrentProgress = newProgress;
        }

        /// <summary>
        /// Sums the pending bundles and subtracts them from the bundle-set totals. For example, 50
        /// bundles of 500 MB with 5 pending totalling 40 MB give _completedCount 45 and
        /// _completedSize 460 MB.
        /// </summary>
        protected void ComputeCompletedSizeAndCount()
        {
            this.totalSizeToDownload = 0L;
            foreach (BundleFileInfo bfi in _downloadList) {
                this.totalSizeToDownload += bfi.Size;
            }
            this.totalBundlesToDownload = _downloadList.Count;
            {
                int count = this.BundleUpdateInfo.Count;
                {
                    long size = this.BundleUpdateInfo.Size;
                    // Both values assume the download list is a subset of the bundle set that
                    // BundleUpdateInfo counts.
                    this._completedSize = size - this.totalSizeToDownload;
                    this._completedCount = count - this.totalBundlesToDownload;
                }
            }
        }

        /// <summary>
        /// The only place that sets IsCheckForUpdateComplete, which makes later CheckForUpdate
        /// calls on this instance return early.
        /// </summary>
        protected void CheckComplete()
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.CheckComplete;
            this.CheckForUpdateProgress = newProgress;

            this.IsCheckForUpdateComplete = true;

            this.OnCheckForUpdateComplete();
        }

		/// <summary>
		/// Processes the download list one bundle at a time: download, then either a direct move or
		/// an unzip, then counters and the history md5. The first exception posts an Error and ends
		/// the run, leaving later bundles untouched. Their history entries stay unchanged, so the
		/// next DownloadBundle lists them again.
		/// </summary>
		protected void ProcessBundles()
        {
            int count = this.BundleUpdateInfo.Count;
            long size = this.BundleUpdateInfo.Size;

            // LastDownloadProgress keeps the totals reached before the current bundle; download
            // progress adds the bytes of the file in flight to it.
            this.CurrentProgress = this.LastDownloadProgress = new BundleUpdateProgress()
            {
                State = BundleUpdateProgressState.Processing,
                TotalCount = count,
                TotalSize = size,
                CurrentCount = this._completedCount,
                CurrentSize = this._completedSize
            };

			long currentDownloadSize = 0L;
			int currentCount = 0;

			SimpleBundleProgress spb;
			spb = new BundleUpdateService.SimpleBundleProgress();
			if (this.ProgressDelegate != null) {
				spb.CurrentCount = 0;
				spb.TotalCount = _downloadList.Count;
				this.ProgressDelegate(spb);
			}
			
			// The list is read on this worker thread while the caller's thread may go on with
			// other work; _downloadList must not be replaced until the run ends.
			foreach (BundleFileInfo bfi in _downloadList)
            {
                try
                {
                    // The downloader returned here is not used, and a null return for an
                    // already-downloaded temp file is fine.
                    this.DownloadEachBundle(bfi, this.BundleUpdateInfo);

                    if (bfi.DirectMode)
                    {
                        this.CopyFileDirectly(bfi);
                    }
                    else
                    {
                        this.ExtractBundle(bfi);
                    }

                    this._completedCount++;
                    this._completedSize += bfi.Size;

					currentCount++;
					currentDownloadSize+=bfi.Size;
                    // The md5 is written only after the install step succeeded, so a failed bundle
                    // stays pending.
                    this.BundleHistoryInfo.SetOrRemoveMd5(bfi.Name, bfi.Md5);

                    this.CurrentProgress = this.LastDownloadProgress = new BundleUpdateProgress()
                    {
                        State = BundleUpdateProgressState.Processing,
                        FileName = bfi.Name,
                        TotalCount = count,
                        TotalSize = size,
                        CurrentCount = this._completedCount,
                        CurrentSize = this._completedSize
                    };

					// spb is a local copy, so the delegate receives a fresh value after each
					// increment.
					if (this.ProgressDelegate != null) {
						spb.CurrentCount++;
						this.ProgressDelegate(spb);
					}
                }
                catch (Exception ex)
                {
                    // The exception text goes into Message, and the Error state is forwarded to
                    // OverallProgress by the CurrentProgress setter.
                    this.CurrentProgress = new BundleUpdateProgress()
                    {
                        State = BundleUpdateProgressState.Error,
                        FileName = bfi.Name,
                        TotalCount = count,
                        TotalSize = size,
                        CurrentCount = this._completedCount,
                        CurrentSize = this._completedSize,
                        Message = ex.ToString()
                    };

                    this.IsDownloading = false;
                    return;
                }
            }

			// A final 0 of 0 call tells the delegate that the run has ended.
			if (this.ProgressDelegate != null) {
				spb.CurrentCount = 0;
				spb.TotalCount = 0;
				this.ProgressDelegate(spb);
			}

            this.CurrentProgress = new BundleUpdateProgress()
            {
				State = BundleUpdateProgressState.UpdateComplete,
                TotalCount = count,
                TotalSize = size,
                CurrentCount = this._completedCount,
                CurrentSize = this._completedSize
            };

            this.IsDownloading = false;
        }

		/// <summary>
		/// Legacy download entry point: gathers the download list for the given tags, and for all
		/// bundles when none are given, then starts the download.
		/// </summary>
		public virtual void DownloadBundle(params string[] tags)
		{
			this.DownloadBundle (delegate () {
				this.GetDownloadListAndBundleHistory(tags);
			});
		}

		/// <summary>
		/// Free bytes on the cache path's volume, unless FakeDiskSpaceAvailable overrides it.
		/// </summary>
		public static long DiskSpaceAvailable
		{
			get {
				// Zero counts as an override, so setting 0 makes every space check report no room.
				if (FakeDiskSpaceAvailable >= 0) {
					return FakeDiskSpaceAvailable;
				}
				
				return PlatformFileUtilities.Instance.GetAvailableSpaceInBytes(StoragePath.Instance.CachePath);
			}
		}
		
        /// <summary>
        /// The three error helpers below all write to CheckForUpdateProgress; only their message
        /// differs.
        /// </summary>
        protected void ErrorCompleteWithProcessingBundleData()
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Error;
            newProgress.Message = "error processing bundle data";
            this.CheckForUpdateProgress = newProgress;
        }

        protected void ErrorCompleteWithInvalidBundleData()
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Error;
            newProgress.Message = "Invalid bundle data received";
            this.CheckForUpdateProgress = newProgress;
        }

        protected void ErrorCompleteWithNoInternetConnection()
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Error;
            newProgress.Message = "Internet connection not available";
            this.CheckForUpdateProgress = newProgress;
        }
        #endregion

        #region Downloading Phase
        /// <summary>
        /// Snapshot of batch totals taken before each bundle starts. Progress callbacks add the
        /// current file's bytes to its CurrentSize.
        /// </summary>
        private BundleUpdateProgress LastDownloadProgress = new BundleUpdateProgress()
        {
            State = BundleUpdateProgressState.Idle,
        };

        /// <summary>
        /// Posts a single-file Downloading state to CurrentProgress, which does not pass it on to
        /// OverallProgress.
        /// </summary>
        protected virtual void OnDownloadingEachBundle(BundleFileInfo bundleInfo,
											long TotalSize = 0, long CurrentSize = 0)
        {
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Downloading;
            newProgress.FileName = bundleInfo.Name;
			newProgress.TotalCount = 1;
            // Zero or negative sizes fall back to the size from the packing list.
            newProgress.TotalSize = TotalSize <= 0 ? bundleInfo.Size : TotalSize;
			newProgress.CurrentCount = 1;
			newProgress.CurrentSize = CurrentSize;
            this.CurrentProgress = newProgress;
        }

        /// <summary>
        /// Uses the instance's AllowWWW setting to choose the downloader.
        /// </summary>
        public EvdaFen.Net.FileDownloader.FileDownloader DownloadEachBundle(BundleFileInfo bundleInfo, BundleUpdateInfo bundleUpdateInfo)
        {
            return this.DownloadEachBundle(bundleInfo, bundleUpdateInfo, this.AllowWWW);
        }

        /// <summary>
        /// Downloads one bundle to bundles/&lt;hash&gt;/&lt;name&gt; under temporary storage. A
        /// temp file whose length equals the listed size is accepted without download, and the
        /// method returns null. Otherwise the old file is deleted and the download retried on
        /// transient errors. Other errors delete the partial file and rethrow.
        /// </summary>
        public EvdaFen.Net.FileDownloader.FileDownloader DownloadEachBundle(BundleFileInfo bundleInfo, BundleUpdateInfo bundleUpdateInfo,
            bool allowWWW) {
            
            EvdaFen.Net.FileDownloader.FileDownloader fd = null;
			
			// Blocks off the main thread while the URL is fetched; an empty result throws
			// BundleUpdateServiceException.
			string baseUrl = this.GetBaseUrl();
			if (string.IsNullOrEmpty(baseUrl)) {
				throw new BundleUpdateServiceException("BaseUrl is empty, probably CheckForUpdate was never done before!");
			}
			
			this.OnDownloadingEachBundle(bundleInfo, 0L, 0L);
			
			// The path includes the current version hash, so temp files from another hash are not
			// found here.
			string downloadedPath = this.GetTempPath(bundleInfo.Name);

			if (File.Exists(downloadedPath)) {
			    FileInfo currentInfo = new FileInfo(downloadedPath);
				CustomLog("BUS:WTF:File already exists(Why am I downloading it?!!!!:"+
                   bundleInfo.Name+":"+bundleInfo.Size+":"+currentInfo.Length);
			}
			// Loops until the old temp file is gone, either by accepting it or by deleting it, and
			// retries deletes every 10 ms.
			while(File.Exists(downloadedPath)) {
				try {
				    FileInfo currentInfo = new FileInfo(downloadedPath);
                    // Only the length is compared, not the md5. A file of the right size from an
                    // earlier attempt counts as complete.
                    if (currentInfo.Length == bundleInfo.Size) {
						// The file has already been downloaded, skip it!
                        BundleUpdateProgress newProgress = new BundleUpdateProgress();
                        newProgress.State = BundleUpdateProgressState.Processing;
                        newProgress.FileName = bundleInfo.Name;
                        newProgress.TotalCount = this.LastDownloadProgress.TotalCount;
                        newProgress.TotalSize = this.LastDownloadProgress.TotalSize;
                        newProgress.CurrentCount = this.LastDownloadProgress.CurrentCount;
                        newProgress.CurrentSize = this.LastDownloadProgress.CurrentSize
                                + bundleInfo.Size;
                        this.CurrentProgress = newProgress;
                        this.OnDownloadingEachBundle(bundleInfo, bundleInfo.Size, bundleInfo.Size);
                        return null;
				    }
				    if ((File.GetAttributes (downloadedPath) & FileAttributes.ReadOnly) > 0) {
				        File.SetAttributes (downloadedPath, FileAttributes.Normal);
				    }
				    // After a successful delete the loop condition ends the retries.
				    File.Delete( downloadedPath );
				}
				catch (Exception x) {
					Debug.LogWarning("failed to delete file but will retry again", 
									downloadedPath, x);
					// The 10 ms wait reuses CopyDirectoriesAndFilesSkip.
					Thread.Sleep(CopyDirectoriesAndFilesSkip);
				}
			}

            // Plain concatenation, so the base URL must end with a separator: "cdn/def/" and
            // "a.bun" give "cdn/def/a.bun".
            string fileUrl = String.Format("{0}{1}", baseUrl, bundleInfo.Name);

		    CustomLog("BUS(Downloading Start):"+bundleInfo.Name);
			
			// The attempt count is set to 1000, so transient failures are retried up to 1000
			// times.
			int retryCount = 1;
			{
				retryCount = 1000;
			}
			// Each pass builds a new downloader; the loop ends early when the download completes.
			while (retryCount>0) {
				retryCount--;
				try {
	                Exception exception = null;

	                string dir = Path.GetDirectoryName(downloadedPath);
	                Directory.CreateDirectory(dir);

					// Writes directly to the temp path; the folder is created just above, because
					// the name can contain subfolders.
					fd = FileDownloaderFactory.Create (fileUrl, downloadedPath, allowWWW);

	                // Progress is posted per chunk, as batch totals plus the bytes of this file so
	                // far.
	                fd.OnProgressChanged += delegate(IFileDownloader fileDownloader) {
	                    BundleUpdateProgress newProgress = new BundleUpdateProgress();
	                    newProgress.State = BundleUpdateProgressState.Processing;
	                    newProgress.FileName = bundleInfo.Name;
	                    newProgress.TotalCount = this.LastDownloadProgress.TotalCount;
	                    newProgress.TotalSize = this.LastDownloadProgress.TotalSize;
	                    newProgress.CurrentCount = this.LastDownloadProgress.CurrentCount;
	                    newProgress.CurrentSize = this.LastDownloadProgress.CurrentSize
	                            + fileDownloader.DownloadedLength;
	                    this.CurrentProgress = newProgress;
						this.OnDownloadingEachBundle(bundleInfo, fileDownloader.TotalLength,
										fileDownloader.DownloadedLength);
	                };
	                // Errors are only recorded here; the polling loop finishes first, then they
	                // are judged.
	                fd.OnError += delegate(IFileDownloader fileDownloader, Exception thrownException) {
	                    exception = thrownException;
	                };
	                // Download starts the transfer; the loop below polls its state until it ends.
	                fd.Download();

					// Polls until the downloader reports Complete, Failed or Cancelled, sleeping
					// DownloadTimeout ms (when above zero) plus 1 ms each time.
					while (fd.State != States.Complete && fd.State != States.Failed
							&& fd.State != States.Cancelled) {
						if (BundleUpdateService.DownloadTimeout > 0) {
							Thread.Sleep( DownloadTimeout );
						}

	                    Thread.Sleep(1);
					}
					// Failed or Cancelled without a recorded exception is neither thrown nor
					// accepted, so the outer loop tries again.
					if (exception!=null) {
	                    // These cases count as transient and fall through to another attempt: a
	                    // message containing "Special", a socket error or an IO error.
	                    if (exception.Message.Contains("Special") || exception is System.Net.Sockets.SocketException || exception is System.IO.IOException)
	                    {
	                        // transient error, retry
	                    }
	                    else if (exception is EvdaFen.Net.FileDownloader.HTTPRequestFileDownloaderException)
	                    {
	                        EvdaFen.Net.FileDownloader.HTTPRequestFileDownloaderException httpEx = (EvdaFen.Net.FileDownloader.HTTPRequestFileDownloaderException)exception;
	
	                        // An HTTP downloader error is retried only when it wraps a socket or
	                        // IO error; any other cause is rethrown.
	                        if (!(httpEx.InnerException is System.Net.Sockets.SocketException || httpEx.InnerException is System.IO.IOException))
	                        {
		                        throw exception;
	                        }
	                    }
	                    else
	                    {
	                        throw exception;
	                    }
	                }

				}
				catch (Exception x) {
	                // A thrown error removes the partial temp file before rethrowing, so the next
	                // run downloads it again.
	                if ( (File.GetAttributes (downloadedPath) & FileAttributes.ReadOnly) > 0) {
	                    File.SetAttributes (downloadedPath, FileAttributes.Normal);
	                }

				    CustomLog("BUS(Deleting(Due to Exception)):"+bundleInfo.Name);
					File.Delete( downloadedPath );
	
					Debug.LogWarning(x.ToString());
					
					throw x;
				}
				
				// Only a complete download leaves the loop early. Otherwise the next pass starts a
				// new download.
				if (fd.State == States.Complete) {
					break;
				}
			}
		    CustomLog("BUS(Done Downloading)):"+bundleInfo.Name);
			// Returns the last downloader, whatever state it reached.
			return fd;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Hashes the whole stream and closes it. The result is uppercase hex, 32 characters for
        /// the 16-byte MD5.
        /// </summary>
        protected static string GetFileMd5(Stream stream)
        {
            using(MD5 md5 = MD5.Create()) {
                byte[] bytes = md5.ComputeHash(stream);
                // The stream is closed here even when the caller also disposes it, as the file
                // overload below does.
                stream.Close();

                return ConvertMd5BytesToString(bytes);
            }
        }

        /// <summary>
        /// Hashes the bytes in memory; the string format matches the stream overload.
        /// </summary>
        protected static string GetFileMd5(byte[] bytes)
        {
            using(MD5 md5 = MD5.Create()) {
                byte[] bytesMd5 = md5.ComputeHash(bytes);

                return ConvertMd5BytesToString(bytesMd5);
            }
        }

        /// <summary>
        /// Opens the file read-only with read sharing and an 8 KB buffer, so the file can still be
        /// read by others during hashing.
        /// </summary>
        protected static string GetFileMd5(string fileName)
        {
            using(FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read,
                    FileShare.Read, 8 * 1024)) {
                return GetFileMd5(fileStream);
            }
        }
        /// <summary>
        /// A null object is hashed as an empty string; any other object is hashed through its
        /// ToString.
        /// </summary>
        protected static string Md5Encode(object obj) {
            return Md5Encode((obj != null) ? obj.ToString() : string.Empty);
        }

        /// <summary>
        /// ASCII encoding turns non-ASCII characters into '?' before hashing, so strings that
        /// differ only in such characters give the same hash.
        /// </summary>
        protected static string Md5Encode(string str)
        {
            using(MD5 md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(Encoding.ASCII.GetBytes(str));
                return ConvertMd5BytesToString(bytes);
            }
        }

        /// <summary>
        /// Two uppercase hex digits per byte: byte 0x0A becomes "0A", so 16 bytes give 32
        /// characters.
        /// </summary>
        protected static string ConvertMd5BytesToString(byte[] bytes) {
            var builder = new StringBuilder();

            foreach (var b in bytes) {
                builder.Append(String.Format("{0:X2}", b));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Compares lengths first and hashes both files only when they match. Used to decide
        /// whether a locked target already holds the same bytes.
        /// </summary>
        public static bool AreIdenticalFiles(string fileName1, string fileName2) {
			FileInfo info1 = new FileInfo(fileName1);
			FileInfo info2 = new FileInfo(fileName2);
			
			// Two files of different length are reported as different without being read.
			if (info1.Length == info2.Length) {
				string md5_1 = BundleUpdateService.GetFileMd5(fileName1);
				string md5_2 = BundleUpdateService.GetFileMd5(fileName2);
				
				if (md5_1 == md5_2) {
					return true;
				}
				return false;
			} else {
				return false;
			}

		}

		/// <summary>
		/// Returns the path unchanged after checking that it stays inside the folder. An entry such
		/// as "../x" resolves outside and throws IOException, which stops that extraction.
		/// </summary>
		private static string GetEntryPathInFolder(string folder, string path)
		{
			string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			// The trailing separator keeps a sibling such as "assets2" from passing as inside
			// "assets".
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				root += Path.DirectorySeparatorChar;
			}
			string full = Path.GetFullPath(path);
			// Ordinal comparison, so matching is case-sensitive even on case-insensitive file
			// systems.
			if (!full.StartsWith(root, StringComparison.Ordinal)) {
				throw new IOException("Zip entry resolves outside of the extraction folder: " + path);
			}
			// The caller's path is returned unchanged, not the resolved full path.
			return path;
		}
		#endregion

		#region Synchronizing Phase (Copy File If Necessary)
		
		/// <summary>
		/// A direct-mode bundle is installed as-is by moving the downloaded file to
		/// StreamingAssets/FilePath. If the old target cannot be deleted but holds the same bytes,
		/// the method returns and keeps it. A locked, different target fails the bundle.
		/// </summary>
		public void CopyFileDirectly(BundleFileInfo BundleInfo, string downloadedPath = "")
		{
            // Progress is posted only for the default call from ProcessBundles, where the file
            // comes from the temp folder.
            if (string.IsNullOrEmpty(downloadedPath)) {
			    OnExtractingBundle(BundleInfo, 0, 0, 0, 0);
			}
			
			StoragePath storage = StoragePath.Instance;
		    string TargetFile = storage.GetStreamingAssetsPath(BundleInfo.FilePath);
		    // An empty downloadedPath means the bundle's temp download; a given path is moved
		    // instead.
		    string currentFile = (downloadedPath==string.Empty) ? this.GetTempPath(
		    					 BundleInfo.Name)
		    					 : downloadedPath;

				// Deletes the old target, retrying while it still exists. When a delete throws and
				// the file matches the download, the method returns and leaves the downloaded file
				// where it is.
				while (File.Exists(TargetFile)) {
					try {
					    if ( (File.GetAttributes (TargetFile) & FileAttributes.ReadOnly) > 0) {
				                File.SetAttributes (TargetFile, FileAttributes.Normal);
				    	}
					    File.Delete(TargetFile);
					} catch (Exception x) {
						UnityEngine.Debug.LogException (x);

						// Hashing both files is the last check before the error goes up to
						// ProcessBundles.
						if (AreIdenticalFiles(currentFile, TargetFile) ) {
							return;
						}
						throw;
					}
				}

            // The target folder is created because FilePath can include subfolders that do not
            // exist yet.
            String targetFile = TargetFile;
            string dir = Path.GetDirectoryName(targetFile);
            if (!Directory.Exists(dir)) {
                Directory.CreateDirectory(dir);
            }


            // A failed move is logged and rethrown, so the caller does not record the bundle.
            try {
            	File.Move(currentFile, TargetFile);
			} catch (Exception x) {
				UnityEngine.Debug.LogException (x);
				throw;
			}
		}


        #endregion

		#region Synchronizing Phase (Extraction)

		/// <summary>
		/// Upper limit for concurrent ExtractBundle calls on this instance; with the default of 1 a
		/// second overlapping call logs a warning and returns without extracting.
		/// </summary>
		public int MaxExtractProcesses = 1;
		/// <summary>
		/// One shared object that the extract progress methods change in place and then assign to a
		/// progress property. Anyone holding that reference sees later changes.
		/// </summary>
		private BundleUpdateProgress CurrentExtractProgress = new BundleUpdateProgress();

		/// <summary>
		/// Uses the bundle's listed size when no total size is given, then passes on to the
		/// name-based overload.
		/// </summary>
		protected virtual void OnExtractingBundle(BundleFileInfo BundleInfo,
										int TotalCount = 0, long TotalSize = 0,
										int CurrentCount = 0, long CurrentSize = 0)
		{
			this.OnExtractingBundle(BundleInfo.Name, TotalCount,
				TotalSize <= 0L ? BundleInfo.Size : TotalSize, CurrentCount, CurrentSize);
		}

		/// <summary>
		/// Posts an Extracting state to CurrentProgress, which does not forward it to
		/// OverallProgress.
		/// </summary>
		protected virtual void OnExtractingBundle(string FileName,
										int TotalCount = 0, long TotalSize = 0,
										int CurrentCount = 0, long CurrentSize = 0)
		{
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Extracting;
			newProgress.FileName = FileName;
            newProgress.TotalCount = TotalCount;
            newProgress.TotalSize = TotalSize;
			newProgress.CurrentCount = CurrentCount;
			newProgress.CurrentSize = CurrentSize;
            this.CurrentProgress = newProgress;
		}

		/// <summary>
		/// Temporary-storage path under bundles/&lt;version hash&gt;; an empty argument gives the
		/// folder itself. The hash comes from GetVersionHash, so the folder follows whichever path
		/// is active.
		/// </summary>
		public string GetTempPath(string path = "") {
            return EvdaFen.IO.StoragePath.Instance.GetTemporaryPath(System.IO.Path.Combine(
						"bundles/" + this.GetVersionHash(), path));
		}

        /// <summary>
        /// Counts running ExtractBundle calls; it goes up on entry and down on both the success and
        /// the failure path.
        /// </summary>
        public int NumberOfExtractProcesses
        {
            get;
            protected set;
        }

        /// <summary>
        /// Unzips a downloaded bundle into &lt;name&gt;.tmp, deletes the zip, then moves the tree
        /// into StreamingAssets and removes the tmp folder. Staging the files first means
        /// StreamingAssets is changed only after every entry was written. Errors are logged with
        /// the source file's size and rethrown so ProcessBundles records an Error.
        /// </summary>
        public void ExtractBundle(BundleFileInfo BundleInfo)
        {
            // Returning here leaves the downloaded zip in place.
            if (this.NumberOfExtractProcesses >= this.MaxExtractProcesses) {
                Debug.LogWarning("Previous extract process is not complete");
                return;
            }
            this.NumberOfExtractProcesses++;

            // The zip is read from the temp download path used by DownloadEachBundle.
            String SourceFileName = this.GetTempPath(BundleInfo.Name);

            try {
                OnExtractingBundle(BundleInfo, 0, 0, 0, 0);

                // step 1
                // extract from storage to bundles cache, i.e.
                // to app/<data>/bundles/<bundlename>.tmp
                string tempFolder = this.GetTempPath(String.Format("{0}.tmp", BundleInfo.Name));
                // The staging folder sits in the same temp folder as the downloads.
                Directory.CreateDirectory(tempFolder);

	            int count = 0;
	            {
	                // The zip is disposed before the source file is deleted, so the file is no
	                // longer held open by ZipFile.
	                using (ZipFile zip = new ZipFile(SourceFileName))
	                {
	                    zip.BufferSize = ZipBufferSize;
	                    zip.ParallelDeflateThreshold = -1L;

						int entriesTotal = 0;
						int entriesCompleted = 0;

						entriesTotal = zip.Entries.Count;
						long uncompressedSize = 0L;
						long uncompressedCurrentSize = 0L;
						foreach(ZipEntry entry in zip.Entries) {
							uncompressedSize+=entry.UncompressedSize;

						}
						foreach (ZipEntry entry in zip.Entries) {
							// The check runs before any folder is created for the entry, so an
							// entry resolving outside the staging folder creates nothing.
							string path = GetEntryPathInFolder(tempFolder, tempFolder + "/" + entry.FileName);

							string pathdir = Path.GetDirectoryName(path);
							
							if (!Directory.Exists(pathdir)) {
								Directory.CreateDirectory(pathdir);
							}
							
	                    	try {
		                    	System.IO.FileStream s = System.IO.File.Create(path);
	                        	entry.Extract(s);
								s.Close();
							} catch (System.Exception ex) {
								// A file entry that fails to extract is logged and rethrown, so the
								// bundle fails and is not recorded. A folder entry cannot be opened
								// as a file; its folder was made above, so it is only logged.
								UnityEngine.Debug.LogException(ex);
								if (!entry.IsDirectory) {
									throw;
								}
							}
						

		                    entriesCompleted++;
							uncompressedCurrentSize+=entry.UncompressedSize;
							this.ExtractProgress(entriesCompleted, entriesTotal, uncompressedCurrentSize, uncompressedSize, BundleInfo);
						}
	
                    	// The count includes folder entries, and is used as the total for move
                    	// progress.
                    	count = zip.Entries.Count;
	                }
	            }
	            // Decremented as soon as the zip is closed; the move below is not counted as
	            // extraction.
	            this.NumberOfExtractProcesses--;


                if ( (File.GetAttributes (SourceFileName) & FileAttributes.ReadOnly) > 0) {
                    File.SetAttributes (SourceFileName, FileAttributes.Normal);
                }	
                // The zip is deleted before the move, so a failure during the move means
                // downloading the bundle again.
                File.Delete(SourceFileName);

                int totalMoved = 0;
                // totalMoved is passed by ref so the recursive copy counts files across all
                // subfolders.
                this.CopyDirectoriesAndFiles(tempFolder, StoragePath.Instance.StreamingAssetsPath,
                        ref totalMoved, count,
                        delegate(int moved, int total) {
                            this.MoveProgress(moved, total, BundleInfo);
                        }
                );

                // A final report with the full count, because the copy reports only every tenth
                // file.
                this.MoveProgress(totalMoved, count, BundleInfo);

                // Recursive delete removes any staging files still left after the move.
                Directory.Delete(tempFolder, true);
            }
            catch (Exception x) {
                // Decremented here as well so a failed extraction does not block later ones.
                this.NumberOfExtractProcesses--;

                Debug.LogWarning(x.ToString(), x);
                FileInfo sourceInfo = new FileInfo(SourceFileName);
                Debug.LogWarning("File length: {0}", sourceInfo.Length);
                // A file under 256 bytes is logged as text to help show what was downloaded
                // instead of a zip.
                if (sourceInfo.Length < 256) {
                    Debug.LogWarning("File contents: {0}", File.ReadAllText(SourceFileName));
                }

                throw;
            }
        }	// ExtractBundle

		/// <summary>
		/// Moves every file from the source tree into the target tree, creating target folders as
		/// needed. Each file first goes to target + ".tmp", then the old target is removed,
		/// retrying while it is locked, or the tmp is dropped when identical. Finally the tmp is
		/// renamed into place. Files are handled before subfolders, and progress is reported every
		/// tenth file.
		/// </summary>
		public void CopyDirectoriesAndFiles(string sourceDirectory, 
					string targetDirectory,
					ref int proceededFiles,
					int totalFiles = 0, Action<int, int> moveProgress = null
					)
		{
			if (!Directory.Exists(targetDirectory)) {
				Directory.CreateDirectory(targetDirectory);
			}

			// GetFiles returns only this folder's files; subfolders are handled by the recursive
			// call at the end.
			foreach (string file in Directory.GetFiles(sourceDirectory)) {
				string target =  Path.Combine(targetDirectory, Path.GetFileName(file));
				string tempTarget = target + ".tmp";
				
				// Delete the tmp to ensure we can copy the file over
				if (File.Exists(tempTarget)) {
					// Clearing read-only is needed before deleting a leftover tmp from an earlier
					// attempt.
					if ( (File.GetAttributes (tempTarget) & FileAttributes.ReadOnly) > 0) {
						File.SetAttributes (tempTarget, FileAttributes.Normal);
					}     			
					File.Delete (tempTarget);
				}
			    // File.Move fails when the destination exists, which is why a leftover tmp is
			    // deleted first.
			    File.Move (file, tempTarget);

				// Move the .tmp to the real file directory
				while(File.Exists(target)) {
					try {
					    if ( (File.GetAttributes (target) & FileAttributes.ReadOnly) > 0) {
				                File.SetAttributes (target, FileAttributes.Normal);
				        }
					    File.Delete(target);
					} catch (Exception x) {
						// A locked target with the same bytes counts as installed: the tmp is
						// deleted and the retry loop ends.
						if (AreIdenticalFiles(target, tempTarget) ) {
						    if ( (File.GetAttributes (tempTarget) & FileAttributes.ReadOnly) > 0) {
					                File.SetAttributes (tempTarget, FileAttributes.Normal);
					        }

							File.Delete(tempTarget);

							break;
						}
						// {2} is CopyAndMoveTimeout and {1} the exception text; at 0 the loop
						// retries with no pause.
						Debug.LogWarning("Cannot delete file '{0}', file possibly locked, will retry in {2} milliseconds:\n{1}",
							target, x.ToString(), CopyAndMoveTimeout);
						if (CopyAndMoveTimeout > 0) {
							Thread.Sleep( CopyAndMoveTimeout );
						}
					}
				}
				// Retries the rename while the target is absent and the tmp exists. When the
				// identical case above removed the tmp, this loop is skipped.
				while(!File.Exists(target) && File.Exists(tempTarget)) {	
					try {
			            File.Move (tempTarget, target);
					} catch (Exception x) {
						Debug.LogWarning("Cannot move file '{0}', file possibly locked, will retry in {2} milliseconds:\n{1}",
							target, x.ToString(), CopyAndMoveTimeout);
						if (CopyAndMoveTimeout > 0) {
							Thread.Sleep( CopyAndMoveTimeout );
						}
					}
				}

				// Counts files in the whole tree, because the counter is shared by reference
				// across recursion.
				proceededFiles++;

				// For example, 25 files give callbacks at 10 and 20; ExtractBundle then reports 25
				// itself.
				if ((proceededFiles % BundleUpdateService.CopyDirectoriesAndFilesSkip == 0) && (moveProgress != null)) {
					moveProgress(proceededFiles, totalFiles);
				}
			}

			// Subfolders keep the same relative name under the target.
			foreach (string directory in Directory.GetDirectories(sourceDirectory)) {
				string target =  Path.Combine(targetDirectory, Path.GetFileName(directory) );

				this.CopyDirectoriesAndFiles(directory, target, ref proceededFiles, totalFiles, moveProgress);
			}

		}   // CopyDirectoriesAndFiles

		/// <summary>
		/// Update-time extraction progress per entry. It writes CurrentSetupProgress twice, once
		/// with a fresh object and once with the shared CurrentExtractProgress. In between it posts
		/// the per-bundle Extracting state to CurrentProgress through OnExtractingBundle.
		/// </summary>
		private void ExtractProgress(int count, int total, long currentBytes, long totalBytes,
											BundleFileInfo bundleFileInfo)
		{
            // these are the same value per bundle file
			this.CurrentExtractProgress.TotalCount = total;
			this.CurrentExtractProgress.CurrentCount = count;
			
            BundleUpdateProgress newProgress = new BundleUpdateProgress();
            newProgress.State = BundleUpdateProgressState.Extracting;
            newProgress.FileName = this.CurrentProgress.FileName;
            newProgress.CurrentCount = count;
            newProgress.CurrentSize = currentBytes;
            // The fresh object is replaced by the shared one a few lines below.
            this.CurrentSetupProgress = newProgress;

			// this is needed to initialize the app's screen on extraction
			this.OnExtractingBundle(bundleFileInfo.Name, total, totalBytes, count, currentBytes);

			// these are progress per bundle file
			this.CurrentExtractProgress.State = BundleUpdateProgressState.Extracting;
			// Unlike the initial-bundle version, the file name comes from the bundle itself.
			this.CurrentExtractProgress.FileName = bundleFileInfo.Name;
			this.CurrentExtractProgress.TotalSize = totalBytes;
			this.CurrentExtractProgress.CurrentSize = currentBytes;
			// The shared object is assigned by reference, so later updates change what readers of
			// CurrentSetupProgress already hold.
			this.CurrentSetupProgress = this.CurrentExtractProgress;

			if (BundleUpdateService.ExtractTimeout > 0) {
				Thread.Sleep( ExtractTimeout );
			}
		}

		protected void ExtractProgress(object sender, Ionic.Zip.ExtractProgressEventArgs e, BundleFileInfo bundleFileInfo)
		{
			// these are the same value per bundle file
			if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry
				|| e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry) {
				this.CurrentExtractProgress.TotalCount = e.EntriesTotal;
				this.CurrentExtractProgress.CurrentCount = e.EntriesExtracted;				
			}

			this.OnExtractingBundle(bundleFileInfo.Name, e.EntriesTotal,
				e.TotalBytesToTransfer, e.EntriesExtracted, e.BytesTransferred);

			// these are progress per bundle file
			this.CurrentExtractProgress.State = BundleUpdateProgressState.Extracting;
			this.CurrentExtractProgress.FileName = bundleFileInfo.Name;
			this.CurrentExtractProgress.TotalSize = e.TotalBytesToTransfer;
			this.CurrentExtractProgress.CurrentSize = e.BytesTransferred;
			this.CurrentProgress = this.CurrentExtractProgress;

			if (BundleUpdateService.ExtractTimeout > 0) {
				Thread.Sleep( ExtractTimeout );
			}
		}
		#endregion

		/// <summary>
		/// Empty hook called for each move progress report with the bundle name and file counts.
		/// </summary>
		protected virtual void OnMovingBundle(string fileName, int totalMoved, int totalFiles)
		{
		}

		/// <summary>
		/// Calls the hook, then sleeps CopyAndMoveTimeout ms when above zero.
		/// </summary>
		protected void MoveProgress(int totalMoved, int totalFiles, BundleFileInfo bundleFileInfo)
		{
			this.OnMovingBundle(bundleFileInfo.Name, totalMoved, totalFiles);

			if (BundleUpdateService.CopyAndMoveTimeout > 0) {
				Thread.Sleep( CopyAndMoveTimeout );
			}
		}

        /// <summary>
        /// Drops the download list and references to history, bundle info and web service. The
        /// history property reloads from storage on its next read. nbus and the static registry are
        /// left as they are.
        /// </summary>
        public virtual void Dispose()
        {
            if (_downloadList != null && _downloadList.Count > 0) {
                _downloadList.Clear();
            }
            _downloadList = null;
			// Goes through the property setter, so the next BundleHistoryInfo read loads the
			// history again.
			this.BundleHistoryInfo = null;
			this.BundleUpdateInfo = null;
			this.WebService = null;
        }

        /// <summary>
        /// Filled on first read from GetAllTags and never refreshed, so tags added by a later
        /// update are not seen.
        /// </summary>
        public List<string> AllBundleTags {
            get {
                if (_allBundleTags == null) {
                    _allBundleTags = GetAllTags();
                }
                return _allBundleTags;
            }
        }

        /// <summary>
        /// True only for a tag in AllBundleTags whose bundles IsBundleReady reports as downloaded.
        /// </summary>
        public bool CheckTag(string tag) {
            if (AllBundleTags.Contains(tag)) {
                if (! IsBundleReady(tag)) {
                    return false;
                }
                return true;
            }
            else {
                return false;
            }
        }
		
		/// <summary>
		/// Used as three things: the file interval for move progress, the millisecond wait before
		/// retrying a temp-file delete, and the polling interval in DecodePackingList.
		/// </summary>
		private const int CopyDirectoriesAndFilesSkip = 10;
		
		/// <summary>
		/// Builds the tag and file maps used by IsBundleReady, GetTags and HaveFile. Returns false
		/// only when packing_list.json is missing from secure storage. Any existing file returns
		/// true, even when its contents match neither expected shape.
		/// </summary>
		public bool DecodePackingList() {
			// When the legacy package JSON exists, PlatformFiles is filled from it, and it limits
			// which bundles TagBunMapping records.
			string fp = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath(GetPackagePath( DefaultTag ));
	        if (File.Exists(fp))
	        {
				UnityEngine.Debug.Log("Start waiting!!!!:"+System.DateTime.Now);
				Stopwatch sw = new Stopwatch();
				sw.Start();
		        // Polls every 10 ms until a check-for-update handler assigns BundleUpdateInfo.
		        // Calling this earlier blocks the calling thread until then.
		        while (BundleUpdateInfo == null)
		        {
		            Thread.Sleep(CopyDirectoriesAndFilesSkip);
		        }
				sw.Stop ();
				UnityEngine.Debug.Log ("Done waiting!!!!:" + System.DateTime.Now + ":" + sw.ElapsedMilliseconds);

				if (this.BundleUpdateInfo != null) {
					UnityEngine.Debug.Log ("Have bundle update info!!!");
				} else {
					UnityEngine.Debug.Log ("No bundleUpdateinfo!!!!");
				}
				
				// A fresh map is built on each call, holding bundle names as both key and value.
				PlatformFiles = new Dictionary<string, string>();
				List<BundleFileInfo> bundles = BundleUpdateInfo.GetAllBundles();
				for (int i = 0; i < bundles.Count;i++) {				
					PlatformFiles.Add(bundles[i].Name,bundles[i].Name);
				}
	        }
			

			// The packing list used for the maps is a separate file in secure storage.
			string nfp = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("packing_list.json");
			if (File.Exists(nfp)) {
				
				// The StreamReader below disposes this stream when the using block ends.
				System.IO.FileStream fs = new FileStream(nfp, FileMode.Open, FileAccess.Read);
		        string text = null;
		        using (StreamReader reader = new StreamReader(fs))
		        {
		            text = reader.ReadToEnd();
		        }
				//  Test Performance on Parse
				Stopwatch sw = new Stopwatch();
				sw.Reset();
				sw.Start();
				// fastJSON returns a Dictionary<string, object> for a JSON object; the Hashtable
				// branch covers parsers that return tables.
				object parsed = fastJSON.JSON.Parse( text );
				sw.Stop();
				
				// The "bundles" entry must be present, because the indexer below throws when the
				// key is missing.
				if (parsed is Dictionary<string,object>) {
					Dictionary<string,object> dic = parsed as Dictionary<string,object>;
					
					Dictionary<string,object> platforms = (Dictionary<string,object>) dic["platforms"];
					Dictionary<string,object> bundlesDic = (Dictionary<string,object>) dic["bundles"];
					if (bundlesDic != null) {
						// Only these two maps are cleared before decoding; TagBunMapping is left
						// as it is.
						this.ReverseMapping.Clear();
						this.BunTagMapping.Clear();

						sw.Reset();
						sw.Start();
						// Holds the lock that HaveFile also takes, so HaveFile does not read the
						// maps halfway through a rebuild.
						using(TimedLock.Lock(ReverseMappingLock))
						{
							try {
								KeyValuePair<string, object>[] kvps = bundlesDic.ToArray();
								foreach(KeyValuePair<string, object> kvp in kvps)
								{							
									DecodeBunKVP(kvp);
								}
							} catch (System.Exception) {
								// A decode exception is logged and stops the remaining entries in
								// this branch.
								UnityEngine.Debug.Log("Exception decoding");
							}
						}
						sw.Stop();
					}				
				} else if (parsed is Hashtable) {
					
					// Hashtable shape: each entry is turned into a key-value pair and decoded the
					// same way, without a catch around the loop.
					Hashtable mainbundle = parsed as Hashtable;
					Hashtable bundle = (Hashtable) mainbundle["bundles"];
					if (bundle != null) {

						this.ReverseMapping.Clear();
						this.BunTagMapping.Clear();

						sw.Reset();
						sw.Start();
						// Same lock as the dictionary branch above.
						using(TimedLock.Lock(ReverseMappingLock))
						{
							foreach (System.Collections.DictionaryEntry dictEntry in bundle){
								KeyValuePair<string, object> kv = new KeyValuePair<string, object>(dictEntry.Key as string, dictEntry.Value);
								DecodeBunKVP(kv);
							}
						}
						sw.Stop();
					}	
				}
				// Reached whenever the file exists, whichever branch ran.
				return true;
			}
			// Only reached when packing_list.json does not exist in secure storage.
			UnityEngine.Debug.LogError("Unable to decode the packing list!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
			return false;
			
		}
		

		
		/// <summary>
		/// Collects, for every bundle that contains the file, the tags whose last "-" segment is an
		/// integer. For example "level-4" ends in "4" and is kept, while "general" is left out. The
		/// maps are read without taking the lock.
		/// </summary>
		public List<string> GetTags(string fn) {
			List<string> tags = new List<string>();
			
			// Keys are bare file names, as stored by DecodeBunKVP.
			if (ReverseMapping.ContainsKey(fn)) {
				//Only have one bundle per filename!!!!
				for (int zz = 0; zz < ReverseMapping[fn].Count;zz++) {
					string bfn = ReverseMapping[fn][zz];
					for (int i = 0; i < BunTagMapping[bfn].Count;i++ ) {
						try {
							string bun = BunTagMapping[bfn][i];
							// A tag without "-" becomes one segment, which is then tested as a
							// whole.
							string[] splitted = bun.Split('-');
							int dummy = 0;
							// Only whether the parse succeeds matters; the parsed number is not
							// used.
							if (Int32.TryParse(splitted[splitted.Length - 1],out dummy)) {
								tags.Add(bun);
							}
						}
						catch (Exception) {
							
						}						
					}
				}
			}
			return tags;
		}
		

		/// <summary>
		/// Reports whether a file's bundle is installed. The first numeric tag of the file's
		/// bundles decides through CheckTag. A known file with no numeric tags counts as present.
		/// An unknown file counts as present only while no map has been decoded, and otherwise logs
		/// an error and returns false.
		/// </summary>
		public bool HaveFile(string fn) {
			// Held for the whole lookup, so DecodePackingList cannot rebuild the maps meanwhile.
			using (TimedLock.Lock(ReverseMappingLock)) {


			    // Assumes every bundle named here also has an entry in BunTagMapping, because the
			    // index below throws otherwise.
			    if (ReverseMapping.ContainsKey (fn)) {
				    //Only have one bundle per filename!!!!
			    
				    for (int zz = 0; zz < ReverseMapping[fn].Count; zz++) {
					    string bfn = ReverseMapping [fn] [zz];
					    for (int i = 0; i < BunTagMapping[bfn].Count; i++) {
						    try {
							    string bun = BunTagMapping [bfn] [i];
							    string[] splitted = bun.Split ('-');
							    int dummy = 0;
							    if (Int32.TryParse (splitted [splitted.Length - 1], out dummy)) {
								    // The first numeric tag returns at once, true or false; later
								    // tags and bundles are not consulted.
								    if (CheckTag (bun)) {
									    return true;
								    } else {
									    return false;
								    }
							    }
						    } catch (Exception x) {
							    UnityEngine.Debug.LogException (x);
						    }						
					    }
				    }
				    // A known file whose bundles carry no numeric tag is treated as present.
				    return true;
				    
			    } else {
				    // An empty map means the packing list was never decoded, and lookups answer
				    // true rather than blocking assets.
				    if (ReverseMapping.Count == 0) {
					    return true;
				    }

				    UnityEngine.Debug.LogError (fn + " does not exists in any bundle!!!!!:" + ReverseMapping.Count);
				    return false;
			    }
		    }
		}
		
		/// <summary>
		/// File name without folders mapped to the bundle filenames that contain it; filled by
		/// DecodeBunKVP.
		/// </summary>
		private Dictionary<string,List<string>> ReverseMapping = new Dictionary<string, List<string>>();
		/// <summary>
		/// Bundle filename mapped to its distinct tags.
		/// </summary>
		private Dictionary<string, List<string>> BunTagMapping = new Dictionary<string, List<string>>();
		/// <summary>
		/// Tag mapped to bundle filenames; a bundle is added only when PlatformFiles lists it, so
		/// with PlatformFiles null the tags get empty lists.
		/// </summary>
		private Dictionary<string, List<string>> TagBunMapping = new Dictionary<string, List<string>>();
		/// <summary>
		/// Used as a set of bundle names from the legacy package JSON; null until DecodePackingList
		/// finds that file.
		/// </summary>
		private Dictionary<string,string> PlatformFiles = null;
		/// <summary>
		/// Lock object shared by DecodePackingList and HaveFile.
		/// </summary>
		private object ReverseMappingLock = new object();
		/// <summary>
		/// Decodes one packing-list bundle entry. The value may be a Hashtable or a Dictionary;
		/// anything else gives an empty entry and adds nothing. "tags" fills BunTagMapping and
		/// TagBunMapping, and "files" fills ReverseMapping. The bundle is named by the entry's
		/// "filename" field, not by kvp.Key. An error in either section is logged and ends only
		/// that section.
		/// </summary>
		public void DecodeBunKVP(KeyValuePair<string, object> kvp) {
						
			Dictionary<string,object> info = new Dictionary<string, object>();
			
			// Bizzarely dev environment returns hashtable while staging returns dictionary
			if (kvp.Value is Hashtable) {
				// A Hashtable is converted to a dictionary so both shapes go through the same
				// code.
				Hashtable tempTable = ((Hashtable) kvp.Value);

				info = tempTable.Cast<DictionaryEntry>().ToDictionary(d => d.Key as string, d => d.Value);

			} else if (kvp.Value is Dictionary<string,object>) { 
				info = (Dictionary<string,object>) kvp.Value;
			}
			// Tags may arrive as List<object> or ArrayList. Any other type leaves the list empty
			// and adds nothing.
			if (info.ContainsKey("tags")) {
				try {
					List<object> listTags = new List<object>();

					if (info["tags"] is List<object>) {
						listTags = (List<object>) info["tags"];
					
					} else if (info["tags"] is System.Collections.ArrayList) {
						System.Collections.ArrayList tmpTags = info["tags"] as System.Collections.ArrayList;					
						listTags = tmpTags.ToList<object>();
					} 
				
					// "filename" must exist whenever tags are present; without it the indexer
					// throws and the catch below ends the tags section.
					for (int index = 0; index < listTags.Count;index++) {
						if (! BunTagMapping.ContainsKey(info["filename"].ToString())) {
							BunTagMapping[info["filename"].ToString()] = new List<string>();
						}
						List<string> lt = BunTagMapping[info["filename"].ToString()];
						// Duplicate tags on one bundle are stored once.
						if (! lt.Contains(listTags[index].ToString())) {
							lt.Add(listTags[index].ToString());
						}
						if (! TagBunMapping.ContainsKey(listTags[index].ToString())) {
							TagBunMapping[listTags[index].ToString()] = new List<string>();
						}
						// The tag key is created even when no bundle is added, so every seen tag
						// is present in TagBunMapping.
						if (PlatformFiles != null) {
							if (PlatformFiles.ContainsKey (info ["filename"].ToString ())) {
								if (info ["filename"].ToString ().Contains ("-hd_pvr-4")) {
									UnityEngine.Debug.Log ("Adding!!!:" + info ["filename"].ToString ());
								}

								// Nothing here checks whether the bundle is already listed under
								// this tag.
								TagBunMapping [listTags [index].ToString ()].Add (info ["filename"].ToString ());
							}
						}
					}
				}
				catch (Exception x) {
					// Logged only; the files section below still runs.
					UnityEngine.Debug.LogException(x);

				}

			}
            // Files may arrive as List<object> or ArrayList. Each entry may be a Dictionary or a
            // Hashtable.
            if (info.ContainsKey("files")) {
				try {
					List<object> listFiles = new List<object>();

					if (info["files"] is List<object>) {
						listFiles = (List<object>) info["files"];

					} else if (info["files"] is System.Collections.ArrayList){
						System.Collections.ArrayList tmpFiles = info["files"] as System.Collections.ArrayList;
						listFiles = tmpFiles.ToList<object>();
								
					} 
				
					for (int index = 0; index < listFiles.Count;index++) {
						Dictionary<string,object> fileInfo = new Dictionary<string, object>();
						
						if (listFiles[index] is Dictionary<string,object>) {
							fileInfo = (Dictionary<string,object>) listFiles[index];
						} else if (listFiles[index] is Hashtable) {
					         fileInfo = (listFiles[index] as Hashtable).Cast<DictionaryEntry>().ToDictionary(d => d.Key as string, d => d.Value);
						}

						
						// Each file entry must have a "file" key, or the indexer throws and the
						// remaining files of this bundle are skipped.
						String file = fileInfo["file"].ToString();
						// Folders are stripped, so "a/b/c.png" is stored as "c.png". Files with
						// the same name in different folders share one entry.
						file = Path.GetFileName(file);
						if (!ReverseMapping.ContainsKey(file)) {
							ReverseMapping[file] = new List<string>();
						}
						// A file may belong to several bundles; each bundle filename is stored
						// once.
						List<string> bl = ReverseMapping[file];
						if (!bl.Contains(info["filename"].ToString())) {
							bl.Add(info["filename"].ToString());
						}
					}
				} catch (Exception x) {
					// Logged only; the entries already added for this bundle stay in the map.
					UnityEngine.Debug.LogException(x);

				}
			}
		}
		
		/// <summary>
		/// Cache behind AllBundleTags; null until first read, and reset only when a new instance is
		/// created.
		/// </summary>
		private List<string> _allBundleTags = null;
		
		public bool UseEvdaFen {
			get;
			set;
		}
    }
    #endregion
}
