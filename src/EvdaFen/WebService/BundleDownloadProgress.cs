using UnityEngine;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using EvdaFen.Threading;

namespace EvdaFen.WebService
{
	// Summarize the progress of a list of BundleFileInfo
	//
	// this valus updated when quried
	// not supposed to change list of listedProgress (please refresh())
	//
	// current implementation stores each Bundle file name (wihout the extension) 
	// all of the prefixs of asset bundle is ommited.
	[Serializable]
	public class BundleDownloadProgress : DownloadProgress
	{
		/// <summary>
		/// Minimum age of the cached totals before UpdateProgress recomputes them;
		/// ForceUpdateProgress ignores it.
		/// </summary>
		public static int UpdateTimeoutInMilliseconds = 1000;
			
		ParallelBundleUpdateService ParallelBundleUpdateService = null;
		List<string> BundleFileNames;
		
		DateTime lastUpdateDateTime = DateTime.Now;
		
		bool IsBundleFilesAddingComplete = false;
		
		public object UpdateProgressLock = new object();
		
		public BundleDownloadProgress(ParallelBundleUpdateService ParallelBundleUpdateService, bool AllowEmptyBundleFiles = true)
		{
			BundleFileNames = new List<string>();
			this.ParallelBundleUpdateService = ParallelBundleUpdateService;
			this.AllowEmptyBundleFiles = AllowEmptyBundleFiles;
		}
		
		/// <summary>
		/// Gets a value indicating whether this <see cref="EvdaFen.WebService.BundleDownloadProgress"/> allow empty bundle files.
		/// </summary>
		/// <value><c>true</c> if allow empty bundle files; otherwise, <c>false</c>.</value>
		public bool AllowEmptyBundleFiles{
			get;
			private set;
		}
		
		
		/// <summary>
		/// Add the specified BundleFileInfo.
		/// 
		/// This where you can add progress data to the BundleUpdateProgress
		/// </summary>
		/// <param name="BundleFileInfo">Bundle file info.</param>
		/// <param name="BundleHistoryInfo">Bundle history info.</param>
		public void Add(BundleFileInfo BundleFileInfo, BundleHistoryInfo BundleHistoryInfo = null)
		{
			// Names already listed are skipped, so adding the same bundle twice never counts it
			// twice in the totals.
			if (BundleFileNames.Contains(BundleFileInfo.Name))
			{
				return;
			}
			
			var BundleFileDownloadProgress = ParallelBundleUpdateService.BundleFileDownloadProgressManager
				.GetOrCreate(BundleFileInfo, BundleHistoryInfo);

			Add(BundleFileInfo.Name, BundleFileDownloadProgress);
		}
		
		/// <summary>
		/// Add the specified BundleFileName, BundleFileInfo and BundleHistoryInfo.
		/// 
		/// This where you can add progress data to the BundleUpdateProgress
		/// </summary>
		/// <param name="BundleFileInfo">Bundle file info.</param>
		/// <param name="BundleHistoryInfo">Bundle history info.</param>
		public void Add(string BundleFileName, BundleFileInfo BundleFileInfo = null, BundleHistoryInfo BundleHistoryInfo = null)
		{
			if (BundleFileNames.Contains(BundleFileName))
			{
				return;
			}
			var BundleFileDownloadProgress = ParallelBundleUpdateService.BundleFileDownloadProgressManager
				.GetOrCreate(BundleFileName, BundleFileInfo, BundleHistoryInfo);
			
			Add(BundleFileName, BundleFileDownloadProgress);
		}
		
		public void Add(string BundleFileName, BundleFileDownloadProgress Progress)
		{
			// This check runs outside the lock, so two threads adding the same name at once could
			// both pass it.
			if (BundleFileNames.Contains(BundleFileName))
			{
				return;
			}
			
			lock (BundleFileNames)
			{
				BundleFileNames.Add(BundleFileName);
				// Totals are bumped here at once; the next ForceUpdateProgress zeroes them and
				// rebuilds them from every listed file.
				AddProgress(Progress);
			}
		}

		/// <summary>
		/// To notify BundleDownloadProgress that, BundleFile Adding is complete
		/// 
		/// USE THIS INSTEAD OF BundleDownloadProgress.Add MULTIPLE TIMES
		/// </summary>
		public void BundleFilesAddingComplete()
		{
			// Until this is set an empty list reads as not complete; after it, an empty list is
			// Complete, or Error when AllowEmptyBundleFiles is false.
			IsBundleFilesAddingComplete = true;
			ForceUpdateProgress();
		}
		
		public BundleFileDownloadProgress GetBundleFileDownloadProgress(BundleFileInfo BundleFileInfo)
		{
			return GetBundleFileDownloadProgress(BundleFileInfo.Name);
		}
		
		public BundleFileDownloadProgress GetBundleFileDownloadProgress(string BundleFileName)
		{
			return ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(BundleFileName);
		}
		
		#region public properties
		int totalBundleFiles = 0;
		public int TotalBundleFiles 
		{
			get 
				{
					return totalBundleFiles;
				}
			private set 
				{
					totalBundleFiles = value;
				}
		}
		
		int completedBundleFiles = 0;
		public int CompletedBundleFiles
		{
			get 
				{
					return completedBundleFiles;
				}
			private set 
				{
					completedBundleFiles = value;
				}
		}
		
		long totalBundleFileSize = 0;
		public long TotalBundleFileSize 
		{
			get 
			{
				return totalBundleFileSize;
			}
			private set 
			{
				if(value == totalBundleFileSize)
				{
					return;
				}
				
				totalBundleFileSize = value;
			}
		}
		
		
		long completedBundleFileSize = 0;
		public long CompletedBundleFileSize 
		{
			get 
				{
					return completedBundleFileSize;
				}
			private set 
				{
					completedBundleFileSize = value;
				}
		}
		#endregion
		
		
		/// <summary>
		/// Gets the bundle file download progress.
		/// 
		/// Call ForceUpdateProgress before this to make sure you have up-to-data data! 
		/// </summary>
		/// <returns>The bundle file download progress.</returns>
		public List<BundleFileDownloadProgress> GetBundleFileDownloadProgress()
		{
			// Each call runs GetOrCreate per name, which also re-syncs every entry with the
			// service's history info.
			return ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreateAll(null, BundleFileNames.ToArray());
		}
		
		/// <summary>
		/// Gets the bundle file names.
		/// </summary>
		/// <returns>The bundle file names.</returns>
		public List<string> GetBundleFileNames()
		{
			return new List<string>(BundleFileNames.ToArray());
		}
		
		/// <summary>
		/// Gets the bundle file download progress by state.
		/// 
		/// Call ForceUpdateProgress before this to make sure you have up-to-data data! 
		/// </summary>
		/// <returns>The bundle file download progress by state.</returns>
		/// <param name="States">States.</param>
		public List<BundleFileDownloadProgress> GetBundleFileDownloadProgressByState(params ProgressState[] States)
		{
			var StateList = new List<ProgressState>(States);
			return GetBundleFileDownloadProgress().FindAll((BundleFileDownloadProgress progress) => {
				return StateList.Contains(progress.State);
			});
		}
		
		/// <summary>
		/// Updates the progress.
		/// </summary>
		public override void UpdateProgress ()
		{
			//check if time out
			if (!IsOutdated)
			{
				return;
			}
			
			//lock only when out dated.
			ForceUpdateProgress();
		}
		
		
		public void ForceUpdateProgress()
		{
			try
			{
				// Dispose is skipped if _ForceUpdateProgress throws, so the lock is only released
				// on the normal path.
				var timedLock = TimedLock.Lock(UpdateProgressLock);
				_ForceUpdateProgress();
				timedLock.Dispose();
			}
			catch (LockTimeoutException)
			{
				// On timeout the totals keep their last values and nothing is rethrown.
				System.Console.WriteLine(GetHashCode() + ":Couldn't get a lock!:" + Thread.CurrentThread.ManagedThreadId + ":" + Thread.CurrentThread.Name);
			}
		}
		
		public void _ForceUpdateProgress() 
		{
			if (ThreadService.IsMainThread)
			{
			}
			
			// Guards against re-entry: the property getters and states read below may call back
			// into UpdateProgress on the same thread.
			if (IsProgressUpdating)
			{
				if (Thread.CurrentThread.ManagedThreadId != ThreadIDRecurse)
				{
					UnityEngine.Debug.Log("Lock not working??!");
				}
				return;
			}
			
			IsProgressUpdating = true;
			ThreadIDRecurse = Thread.CurrentThread.ManagedThreadId;
			
			bool IsAllComplete = true;
			bool IsInProgress = false;
			bool IsError = false;
			
			// All totals are rebuilt from scratch on each pass, so readers between these lines and
			// the loop's end can see partly summed values.
			CompletedBundleFiles = 0;
			CompletedBundleFileSize = 0;
			TotalBundleFiles = 0;
			TotalBundleFileSize = 0;
			fakeCompletedBundleFileSize = 0;
			
			if (BundleFileNames.Count>0)
			{
				BundleFileDownloadProgress[] progressList = null;

				// we have to lock at the listing function of FileNames manuanlly..
				lock(BundleFileNames)
				{
					// The names are copied under the same lock Add uses, so the loop below works
					// on a snapshot while other threads keep adding.
					progressList = BundleFileNames.Select(BundleFileName => ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(BundleFileName))
						.ToArray();
				}
							
				Exception = null;
				
				foreach (BundleFileDownloadProgress progress in progressList)
				{	
					if (progress.State == ProgressState.Error)
					{
						IsError = true;
						// With several failed files, the exception kept is the last one in list
						// order.
						Exception = progress.Exception;
					}
					if (progress.State != ProgressState.Complete)
					{
						IsAllComplete = false;
					}
					//don't echo the code because IsInProgress could be overridden by downloaded status - master and local
					if (progress.State == ProgressState.Downloading)
					{	
						IsInProgress = true;
					}
					if (progress.State == ProgressState.Extracting)
					{	
						IsInProgress = true;
					}
					if (progress.State == ProgressState.Moving)
					{	
						IsInProgress = true;
					}
					
					AddProgress(progress);
				}
			}
			else
			{
				//wait until there are some bundle file to update and 			
				IsAllComplete = IsBundleFilesAddingComplete;
				if (IsBundleFilesAddingComplete && !AllowEmptyBundleFiles)
				{
					IsError = true;
					Exception = new ParallelBundleUpdateServiceException("bundle file list is empty");
				}
			}
			
			// A disk-space error overrides every other state, even when all files are complete.
			if (!IsSpaceAvailableEnough)
			{
				IsError = true;
				Exception = new ParallelBundleUpdateServiceException("Running out of disk space. Disk full!");
			}
				
			// Priority is Error, then Complete, then Downloading, then Queued, then Idle; any one
			// failed file makes the whole set Error.
			if (IsError)
			{
				State = ProgressState.Error;
			}				
			else if (IsAllComplete)
			{
				State = ProgressState.Complete;
			}				
			else if (IsInProgress)
			{
				State = ProgressState.Downloading;
			}
			else if (BundleFileNames.Count>0)
			{
				State = ProgressState.Queued;
			}
			else
			{
				State = ProgressState.Idle;
			}
			
			lastUpdateDateTime = DateTime.Now;
			IsProgressUpdating = false;
		}
		
		public override void StartTrackStateChange ()
		{
			//if we have already completed, don't track that status. just keep it.
			if (State != ProgressState.Complete)
			{
				base.StartTrackStateChange();
			}
		}
		
		public bool IsOutdated
		{
			get{
				//update downronload progress if we are out dated
				return (DateTime.Now - lastUpdateDateTime).TotalMilliseconds >= BundleDownloadProgress.UpdateTimeoutInMilliseconds;//second
			}
		}
		
		// macro's state overrided!
		public override ProgressState State
		{
			get{
				return base.State;
			}
			set
			{
				// Leaving Error is still allowed; it is only logged.
				if (base.State == ProgressState.Error && value != base.State)
				{
					UnityEngine.Debug.LogError("Seems to be resetting:" + value + ":" + GetType());
					UnityEngine.Debug.LogError("Name:" + Name);
				}
				
				base.State = value;
			}
		}
		
		int ThreadIDRecurse;
		
		bool IsProgressUpdating = false;

		long fakeCompletedBundleFileSize = 0;
		void AddProgress(BundleFileDownloadProgress Progress)
		{
			TotalBundleFiles++;
			if (Progress.State == ProgressState.Complete)
			{
				CompletedBundleFiles++;
			}
			
			CompletedBundleFileSize += Progress.DownloadedFileSize;
			// This sum weights each file's blended progress by its size, so extract and move
			// phases count too; e.g. 100 bytes at 0.5 adds 50 even if all 100 bytes are
			// downloaded.
			fakeCompletedBundleFileSize += 
				Progress.Progress!=1.0f?(long)(Progress.TotalFileSize * Progress.Progress):Progress.TotalFileSize;
			
			//to avoid the zero division error use the when 0
			if (Progress.TotalFileSize > 0)
			{
				TotalBundleFileSize += Progress.TotalFileSize;
			}
		}
		
		
		float bdLastProgress = 0;//last non zero progress
		public override float Progress
        {
            get
            {
				UpdateProgress();
				
                if (BundleFileNames.Count == 0)
                {	
					if (IsBundleFilesAddingComplete && AllowEmptyBundleFiles)
					{
						bdLastProgress = 1.0f;
						return 1.0f;
					}
					
					bdLastProgress = 0.0f;
					return 0.0f;
                }

				float totalProgress = 0;
					
				// With a zero total size the result stays 0, which avoids dividing by zero.
				if (TotalBundleFileSize == 0)
				{
					//just making sure this never happens
				}
				else
				{
					totalProgress = (float)fakeCompletedBundleFileSize/(float)TotalBundleFileSize;
				}

                float newProgress = Mathf.Clamp01(totalProgress);
				bdLastProgress = newProgress;
				return bdLastProgress;//if new progress is less, just adapt
			}
		}
		
		public override void Dispose()
		{
			base.Dispose();
			BundleFileNames = null;
			ParallelBundleUpdateService = null;
		}
		
		public void Reset()
		{
			BundleFileNames.Clear();
		}
		
		public override void ResetProgress ()
		{
			base.ResetProgress ();
			
			// Complete files keep their progress and stored md5, so only unfinished files are
			// downloaded again.
			foreach(BundleFileDownloadProgress progressEntity in GetBundleFileDownloadProgress().ToArray())
			{
				if (progressEntity.State == ProgressState.Complete)
				{
					continue;
				}
				
				progressEntity.ResetProgress();
				
				//don't update to the server until its is really completed
				ParallelBundleUpdateService.BundleHistoryInfo.RemoveMd5(progressEntity.FileName);
			}
			
			//reset local progress status. don't refer to the bundlefile progress entities here else we might end up complete
			bdLastProgress = 0.0f;
		}
		
		public override long GetDiskSpaceRequired()
		{
			if (State != ProgressState.Complete)
			{
				// Twice the remaining bytes are asked for; e.g. 300 MB total with 100 MB done
				// needs 400 MB free.
				return (TotalBundleFileSize - CompletedBundleFileSize) * 2;//we should have two times of the space. 
			}

			return 0;
		}
	}
}
