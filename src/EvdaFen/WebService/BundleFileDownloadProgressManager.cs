using System.Collections.Generic;

namespace EvdaFen.WebService
{
	/// <summary>
	/// Provider for BundleFileDownloadProgress instances
	/// </summary>
	public class BundleFileDownloadProgressManager : System.IDisposable
	{
		/// <summary>
		/// One progress object per file name, shared by every BundleDownloadProgress that lists
		/// that name.
		/// </summary>
		Dictionary<string, BundleFileDownloadProgress> bundleFileDownloadProgresses;
		protected BundleUpdateServiceDebugLogger Debug;
		ParallelBundleUpdateService ParallelBundleUpdateService;
		
		public BundleFileDownloadProgressManager(ParallelBundleUpdateService ParallelBundleUpdateService)
		{
			bundleFileDownloadProgresses = new Dictionary<string, BundleFileDownloadProgress>();
			this.ParallelBundleUpdateService = ParallelBundleUpdateService;
			Debug = new BundleUpdateServiceDebugLogger(this);
		}
		
		/// <summary>
		/// Gets or create BundleFileDownloadProgress instance
		/// </summary>
		/// <returns>The or create.</returns>
		/// <param name="BundleFileInfo">Bundle file info.</param>
		/// <param name="BundleHistoryInfo">Bundle history info.</param>
		public BundleFileDownloadProgress GetOrCreate(BundleFileInfo BundleFileInfo, BundleHistoryInfo BundleHistoryInfo = null)
		{
			return GetOrCreate(BundleFileInfo.Name, BundleFileInfo, BundleHistoryInfo);
		}
		
		/// <summary>
		/// Gets or create BundleFileDownloadProgress instance
		/// </summary>
		/// <returns>The or create.</returns>
		/// <param name="BundleFileName">Bundle file name.</param>
		/// <param name="BundleFileInfo">Bundle file info.</param>
		/// <param name="BundleHistoryInfo">Bundle history info.</param>
		public BundleFileDownloadProgress GetOrCreate(string BundleFileName, BundleFileInfo BundleFileInfo = null, BundleHistoryInfo BundleHistoryInfo = null)
		{
			// Without an explicit history, the service's own history decides which files count as
			// already complete.
			if (BundleHistoryInfo == null)
			{
				BundleHistoryInfo = ParallelBundleUpdateService.BundleHistoryInfo;
			}
			
			BundleFileDownloadProgress progress = null;
			// The dictionary has no locking, so it must only be read and changed from one thread
			// at a time.
			if (!bundleFileDownloadProgresses.TryGetValue(BundleFileName, out progress))
			{
				progress = new BundleFileDownloadProgress(ParallelBundleUpdateService, BundleFileName);
				bundleFileDownloadProgresses[BundleFileName] = progress;
				
				if (BundleFileInfo != null)
				{
					progress.TotalFileSize = BundleFileInfo.Size;
				}
			}
			
			//sync every time
			if (progress != null)
			{
				// Sync runs on every lookup, not just on creation, so a changed size or md5 match
				// is picked up on each call.
				progress.Sync(BundleFileInfo, BundleHistoryInfo);
			}
			
			return progress;
		}
		
		/// <summary>
		///  Gets or create list of all BundleFileDownloadProgress instance by BundleFileName arrays
		/// </summary>
		/// <returns>The or create all.</returns>
		/// <param name="BundleHistoryInfo">Bundle history info.</param>
		/// <param name="BundleFileNames">Bundle file names.</param>
		public List<BundleFileDownloadProgress> GetOrCreateAll(BundleHistoryInfo BundleHistoryInfo = null, params string[] BundleFileNames)
		{
			var list = new List<BundleFileDownloadProgress>();
			foreach(var Info in BundleFileNames)
			{
				// No file info is passed here, so Sync leaves size and state unchanged for
				// existing entries.
				list.Add(GetOrCreate(Info, null, BundleHistoryInfo));
			}
			
			return list;
		}
		
		/// <summary>
		/// Gets or create list of all BundleFileDownloadProgress instance by BundleFileInfo arrays 
		/// </summary>
		/// <returns>The or create all.</returns>
		/// <param name="BundleHistoryInfo">Bundle history info.</param>
		/// <param name="BundleFileInfos">Bundle file infos.</param>
		public List<BundleFileDownloadProgress> GetOrCreateAll(BundleHistoryInfo BundleHistoryInfo = null, params BundleFileInfo[] BundleFileInfos)
		{
			var list = new List<BundleFileDownloadProgress>();
			foreach(var Info in BundleFileInfos)
			{
				list.Add(GetOrCreate(Info, BundleHistoryInfo));
			}
			
			return list;
		}
		
		public void DebugProgresses()
		{
			foreach (KeyValuePair<string, BundleFileDownloadProgress> row in bundleFileDownloadProgresses)
			{
			}
		}
		
		/// <summary>
		/// Dispose all
		/// </summary>
		public virtual void Dispose()
		{
			// Every tracked progress is disposed, including those still listed by a
			// BundleDownloadProgress.
			foreach (BundleFileDownloadProgress Progress in bundleFileDownloadProgresses.Values)
			{
				Progress.Dispose();
			}
			bundleFileDownloadProgresses.Clear();
			bundleFileDownloadProgresses = null;
			ParallelBundleUpdateService = null;
		}
	}
}
