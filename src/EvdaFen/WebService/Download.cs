/*
 * Tracks the state and progress of bundle update work and reports state changes through events.
 * DownloadProgress holds the state machine: a change to State raises OnStateChanged, then OnStart,
 * OnError or OnComplete according to the new state, and it resets progress when leaving Error.
 * BundleUpdateServiceSetupProgress and BundleUpdateServiceCheckForUpdateProgress wrap a
 * ParallelBundleUpdateService's setup and check-for-update progress objects. They copy the
 * service's state into State each time it is read, and turn it into a 0 to 1 Progress value and a
 * disk space estimate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvdaFen;
using EvdaFen.Diagnostics;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Threading;
using Ionic.Zip;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Diagnostics;

namespace EvdaFen.WebService
{
    public abstract class DownloadProgress : IStateAndProgress, IDisposable
    {
        /// <summary>
        /// Because this field is named Debug, code in this class writes UnityEngine.Debug in full
        /// to reach Unity's logger.
        /// </summary>
        protected BundleUpdateServiceDebugLogger Debug;
		
		    protected DownloadProgress()
        {
            Debug = new BundleUpdateServiceDebugLogger(this);
        }        
        
        public string Name = "Unknown";
        public ProgressState state;
        /// <summary>
        /// Counts State changes made while a notification is already running; it is zeroed before
        /// and after each outermost notification.
        /// </summary>
        public int Recursion;

        private Exception exception;

        public abstract long GetDiskSpaceRequired();

        private bool isOnStartCalled = false;
        private bool IsTriggerOnStateChangedCalled = false;

        public virtual ProgressState State
        {
            get { return state; }

            // Only the outermost change notifies, and a change made during TriggerOnStateChanged
            // is stored without raising events. Example: going from Error to Downloading runs
            // ResetProgress, which sets Idle, and then Downloading is restored. Both nested sets
            // only raise Recursion. The switch then sees Downloading with a last state of Error,
            // so OnStart is not raised.
            set
            {
                if (state != value)
                {
                    ProgressState lastState = state;
                    state = value;

                    if (value == ProgressState.Complete && state != value)
                    {
                        UnityEngine.Debug.Log("Progress state changed to Complete");
                        var trace = StackTraceUtility.ExtractStackTrace();
                        UnityEngine.Debug.Log("Complete state stack:" + trace);
                    }

                    if (IsTriggerOnStateChangedCalled)
                    {
                        Recursion++;
                        return;
                    }
                    IsTriggerOnStateChangedCalled = true;
                    Recursion = 0;
                    TriggerOnStateChanged(lastState);
                    Recursion = 0;
                    IsTriggerOnStateChangedCalled = false;
                }
            }
        }

        public int ErrorCount { get; protected set; }

        /// <summary>
        /// Worked out at read time, not stored. Outside Error it is None; in Error it is the first
        /// cause that applies, checked in this order: no internet connection, not enough disk
        /// space, unknown.
        /// </summary>
        public virtual BundleErrorType ErrorType
        {
            get
            {
                if (State == ProgressState.Error)
                {
                    if (!HttpRequest.IsInternetConnectionAvailable)
                    {
                        return BundleErrorType.InternetConnection;
                    }
                    else if (!IsSpaceAvailableEnough)
                    {
                        return BundleErrorType.NotEnoughDiskSpace;
                    }
                    else
                    {
                        return BundleErrorType.Unknown;
                    }
                }
                return BundleErrorType.None;
            }
        }

        /// <summary>
        /// Strictly greater, so free space exactly equal to the requirement counts as not enough.
        /// </summary>
        public virtual bool IsSpaceAvailableEnough
        {
            get
            {
                return BundleUpdateService.DiskSpaceAvailable > GetDiskSpaceRequired();
            }
        }

        public Exception Exception
        {
            get
            {
                return exception;
            }
            set
            {
                exception = value;
            }
        }

        /// <summary>
        /// Uses the stored exception's full text when there is one, and otherwise the ErrorType
        /// name, which is None unless State is Error.
        /// </summary>
        public virtual string GetErrorMessage()
        {
            if (Exception != null)
            {
                return Exception.ToString();
            }
            return ErrorType.ToString();
        }

        /// <summary>
        /// Raises OnStateChanged first, then deals with the state being left and the state being
        /// entered.
        /// </summary>
        protected virtual void TriggerOnStateChanged(ProgressState lastState)
        {
            InternalTriggerOnStateChanged(lastState);

            // Leaving Error clears progress through ResetProgress but puts the new state back, so
            // a retry starts from zero in the state it was moved to.
            if (lastState == ProgressState.Error)
            {
                var lastStateBeforeReset = State;
                ResetProgress();
                State = lastStateBeforeReset;
            }

            switch (State)
            {
                case ProgressState.Downloading:
                    // Only a move into Downloading from Queued or Idle counts as a start; coming
                    // back from Extracting or Error does not.
                    if ((lastState == ProgressState.Queued) || (lastState == ProgressState.Idle))
                    {
                        InternalTriggerOnStart();
                    }
                    break;

                case ProgressState.Error:
                    // Each entry into Error adds one, and nothing in this class lowers the count.
                    ErrorCount += 1;
                    if (GetType() != typeof(BundleFileDownloadProgress))
                    {
                        UnityEngine.Debug.Log( "Error count:" + ErrorCount+":"+State+":"+GetType());
                    }
                    InternalTriggerOnError();
                    break;

                case ProgressState.Complete:
                    InternalTriggerOnComplete();
                    break;
            }
        }

		public event Action<IStateAndProgress, ProgressState> OnStateChanged;
		
		public event Action<IStateAndProgress> OnStart;
		
		public event Action<IStateAndProgress> OnError;
		
		public event Action<IStateAndProgress> OnComplete;

        protected void InternalTriggerOnStateChanged(ProgressState lastState)
        {
			if (OnStateChanged != null)
				OnStateChanged(this, lastState);
        }

        /// <summary>
        /// Runs at most once per instance, because ResetProgress does not clear the flag, so a
        /// retry after an error never raises OnStart again. It also hands this progress to
        /// DownloadProgressManager before the handlers run.
        /// </summary>
        protected void InternalTriggerOnStart()
        {
            if (!isOnStartCalled)
            {
                isOnStartCalled = true;
                StartTrackStateChange();
				if (OnStart != null)
					OnStart(this);
            }
        }

        protected void InternalTriggerOnError()
        {
			if (OnError != null)
				OnError(this);
        }

        protected void InternalTriggerOnComplete()
        {
			if (OnComplete != null)
				OnComplete(this);
        }

        public virtual void StartTrackStateChange()
        {
            DownloadProgressManager.AddProgress(this);
        }

		
		private bool isTrackingStateChange;

        /// <summary>
        /// Calls UpdateProgress about every 0.1 seconds while the tracking flag is set, and clears
        /// the flag itself when State reads Complete. Dispose clears it too, which ends the loop at
        /// its next check.
        /// </summary>
        protected IEnumerator TrackStateChangeEnumerator()
        {
            while (isTrackingStateChange)
            {
				UpdateProgress();
				
				if (State == ProgressState.Complete)
				{
					isTrackingStateChange = false;
					yield break;
				}

                yield return new ContinueAfterSeconds(0.1f);
            }
            yield break;
        }

        public virtual void UpdateProgress()
        {
        }

        public virtual void Dispose()
        {
            isTrackingStateChange = false;
        }

        /// <summary>
        /// Goes through the State setter, so a reset outside a notification raises the usual events
        /// for Idle.
        /// </summary>
        public virtual void ResetProgress()
        {
            State = ProgressState.Idle;
        }

        public abstract float Progress { get; }

        public override string ToString()
        {
            // Example: Downloading with Progress 0.425 gives "Downloading 42.5%".
            return string.Format("{0} {1:0.0}%", State, Progress * 100);
        }

    }

    [Serializable]
    public class BundleUpdateServiceSetupProgress : DownloadProgress
    {
        public BundleUpdateServiceSetupProgress(ParallelBundleUpdateService BundleUpdateService)
        {
            this.BundleUpdateService = BundleUpdateService;
        }

        ParallelBundleUpdateService BundleUpdateService;

        /// <summary>
        /// Read anew on each use, so it always follows the service's current setup progress object.
        /// </summary>
        BundleUpdateProgress BusSetupProgress
        {
            get { return BundleUpdateService.SetupProgress; }
        }

        /// <summary>
        /// Leaving Idle counts as the start: OnStart is raised and the base handling, with its
        /// error counting and completion event, is skipped for that change.
        /// </summary>
        protected override void TriggerOnStateChanged(ProgressState lastState)
        {
            InternalTriggerOnStateChanged(lastState);

            if (lastState == ProgressState.Idle)
            {
                InternalTriggerOnStart();
                return;
            }
            base.TriggerOnStateChanged(lastState);
        }

        public override ProgressState State
        {
            // Reading State copies the service's setup state into the base setter, so a plain read
            // can raise state events. Service states not listed here keep the last copied state.
            get
            {
                switch (BusSetupProgress.State)
                {
                    case BundleUpdateProgressState.Processing:
                        base.State = ProgressState.Downloading;
                        break;

                    case BundleUpdateProgressState.Extracting:
                        base.State = ProgressState.Extracting;
                        break;

                    case BundleUpdateProgressState.SetupComplete:
                        base.State = ProgressState.Complete;
                        break;

                    case BundleUpdateProgressState.Error:
                        base.State = ProgressState.Error;
                        break;
                }
                return base.State;
            }
            
			set
			{
				base.State = value;
			}
        }

        /// <summary>
        /// Share of the bar given to the download phase; extraction fills the remaining 0.8.
        /// </summary>
        private const float ProgressRatio = 0.2f;

        public override float Progress
        {
            get
            {
                if (State == ProgressState.Complete)
                {
                    return 1;
                }

                // Without a setup progress object, or with a total of zero, it reports 0, so the
                // divisions below never divide by zero.
                if (BusSetupProgress == null)
                {
                    return 0;
                }
                else if (BusSetupProgress.TotalCount == 0)
                {
                    return 0;
                }

                // Example with 5 of 10 items: Downloading gives 0.2 * 5 / 10 = 0.1, and Extracting
                // gives 0.2 + 0.8 * 5 / 10 = 0.6.
                switch (State)
                {
                    case ProgressState.Downloading:
                        return Mathf.Min(1, ProgressRatio * BusSetupProgress.CurrentCount / BusSetupProgress.TotalCount);

                    case ProgressState.Extracting:
                        return Mathf.Min(1, ProgressRatio + (1 - ProgressRatio) *
                          BusSetupProgress.CurrentCount / BusSetupProgress.TotalCount);

                    case ProgressState.Complete:
                        return 1;

                    default:
                        return 0;
                }

            }
        }

        /// <summary>
        /// Drops the service reference after stopping tracking. State, Progress and
        /// GetDiskSpaceRequired read through that reference, so they must not be used after
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            BundleUpdateService = null;
        }

        /// <summary>
        /// Needs nothing once setup is complete. With the new update service the estimate is the
        /// initial bundle size plus half, so 100 MB gives 150 MB. Otherwise it adds up the initial
        /// bundles listed for "general".
        /// </summary>
        public override long GetDiskSpaceRequired()
        {
            if (this.State != ProgressState.Complete)
            {
                long diskSizeRequired = 0;
                if (this.BundleUpdateService.UseNewBundleUpdateService)
                {
                    diskSizeRequired = (long)(this.BundleUpdateService.nbus.InitialBundleSize*1.5f);

                    return diskSizeRequired;
                }
                
                var info = BundleUpdateInfo.GetOrCreate(BundleUpdateService, "general", null);
                List<BundleFileInfo> initialBundles = info.GetInitialBundles();
                foreach (BundleFileInfo bfi in initialBundles)
                {
                    // Example: bundles of 10 MB and 20 MB, where only the first is present on disk
                    // and not in direct mode, need 20 + 20 = 40 MB.
                    if (PlatformFileUtilities.Instance.FileExists(bfi.Name) && !bfi.DirectMode)
                    {
                        //because the file will be moved to the persistent storage
                        diskSizeRequired += bfi.Size * 2;
                    }
                    else
                    {
                        diskSizeRequired += bfi.Size;
                    }
                }

                return diskSizeRequired;
            }
            return 0;
        }

    }

    [Serializable]
    public class BundleUpdateServiceCheckForUpdateProgress : DownloadProgress
    {
        public BundleUpdateServiceCheckForUpdateProgress(ParallelBundleUpdateService BundleUpdateService)
        {
            this.BundleUpdateService = BundleUpdateService;
        }

        ParallelBundleUpdateService BundleUpdateService;

        BundleUpdateProgress BusCheckForUpdateProgress
        {
            get { return BundleUpdateService.CheckForUpdateProgress; }
        }

        protected override void TriggerOnStateChanged(ProgressState lastState)
        {
            InternalTriggerOnStateChanged(lastState);

            if (lastState == ProgressState.Idle)
            {
                InternalTriggerOnStart();
                return;
            }
            base.TriggerOnStateChanged(lastState);
        }

        public override ProgressState State
        {
            // Like the setup wrapper, reading State copies the service's state into it. Here
            // checking, verifying and processing all count as Downloading, and any service state
            // not listed turns it to Idle.
            get
            {
                switch (BusCheckForUpdateProgress.State)
                {
                    case BundleUpdateProgressState.Checking:
                        base.State = ProgressState.Downloading;
                        break;

                    case BundleUpdateProgressState.Verifying:
                        base.State = ProgressState.Downloading;
                        break;

                    case BundleUpdateProgressState.Processing:
                        base.State = ProgressState.Downloading;
                        break;

                    case BundleUpdateProgressState.Extracting:
                        base.State = ProgressState.Extracting;
                        break;

                    case BundleUpdateProgressState.CheckComplete:
                        base.State = ProgressState.Complete;
                        break;

                    case BundleUpdateProgressState.Error:
                        base.State = ProgressState.Error;
                        break;

                    default:
                        base.State = ProgressState.Idle;
                        break;
                }
                return base.State;
            }

            set
            {
                base.State = value;
            }
        }

        float progress;

        public override float Progress
        {
            get
            {
                // Fixed steps rather than a count: 0.1 while downloading, 0.5 while extracting and
                // 1 when complete. Idle and Error keep the last value until ResetProgress sets it
                // back to 0.
                switch (State)
                {
                    case ProgressState.Downloading:
                        progress = 0.1f;
                        break;

                    case ProgressState.Extracting:
                        progress = 0.5f;
                        break;

                    case ProgressState.Complete:
                        progress = 1;
                        break;
                }
                
				return progress;
            }

        }

        public override void Dispose()
        {
            base.Dispose();
            BundleUpdateService = null;
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            progress = 0;
        }

        public override long GetDiskSpaceRequired()
        {
            // A flat estimate while the check is not complete, then zero.
            if (this.State != ProgressState.Complete)
            {
                return 1000000;  // 1MB
            }
            return 0;
        }

    }
}
