using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;


namespace EvdaFen.WebService
{
	/// <summary>
	/// Download progress manager, track prgress state change
	/// </summary>
	public static class DownloadProgressManager
	{
		/// <summary>
		/// This is not used by the tracking loop shown here.
		/// </summary>
		public static int BatchProcessSize = 50;//per second 
		
		/// <summary>
		/// DownloadProgress instances that are kept track for progress
		/// </summary>
		static List<DownloadProgress> progresses = new List<DownloadProgress>();
		
		/// <summary>
		/// Add DownloadProgress to keep track of
		/// </summary>
		/// <param name="progress">Progress.</param>
		public static void AddProgress(DownloadProgress progress)
		{
			lock (progresses)
			{
				if (!progresses.Contains(progress))
				{
					progresses.Add(progress);
					StartTrackStateChange();
				}
			}
		}
		
		/// <summary>
		/// Remove DownloadProgress from the tracking list
		/// </summary>
		/// <param name="progress">Progress.</param>
		public static bool RemoveProgress(DownloadProgress progress)
		{
			lock (progresses)
			{
				return (progresses.Remove(progress));
			}
		}

		/// <summary>
		/// Start tracking
		/// </summary>
		static bool isTrackingStateChange = false;
		
		public static float BatchProcessDelay = 0.1f;
		
		public static void StartTrackStateChange()
		{
			// The flag is read and set without a lock, so two racing callers could start two
			// tracking loops.
			if (isTrackingStateChange)
			{
				return;
			}
			isTrackingStateChange = true;
			
			var prio = (int)ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Main;
			if (TrackStateChangeAction == null)
			{
				TrackStateChangeAction = TrackStateChange;
			}
			
			// The tracking loop runs on a pool thread at the lowest priority and ends by itself
			// once the list is empty.
			ParallelBundleUpdateServiceThreadManager.StartThread(
				(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel)prio,
				TrackStateChangeAction,
				Amib.Threading.WorkItemPriority.Lowest);
		}
		
		static System.Action TrackStateChangeAction;
		static void TrackStateChange()
		{
			var i = 0;
			while(progresses.Count > 0 && Thread.CurrentThread.IsAlive)
			{
				// The list may shrink during this loop, so i can pass Count; then the pass stops
				// and the next one starts from the beginning.
				for(var j = 0; j < progresses.Count; j++)
				{
					// Only the list read is locked: UpdateProgress fires state events whose handlers
					// take other locks, so it runs outside the list lock.
					DownloadProgress progress;
					lock (progresses)
					{
						if (i >= progresses.Count)//restart from the beginning
						{
							i = 0;
							break;
						}
						progress = progresses[i];
					}
					
					if (progress != null) //needs refresh
					{
						//if completed then remove the downloaded file
						if (progress.State == ProgressState.Complete)
						{
							// Complete entries leave the list without moving i, so the next entry
							// moves into the same index.
							RemoveProgress(progress);
							if (progresses.Count == 0)
							{
								break;
							}
						}
						else
						{
							progress.UpdateProgress();
							i ++;
						}
					}
				}				
				
				//http://msdn.microsoft.com/ja-jp/library/system.threading.thread.sleep.aspx
				Thread.Sleep((int)(BatchProcessDelay*100));
			}
			// Cleared only when the loop ends; a progress added just before this line will not
			// start a new loop.
			isTrackingStateChange = false;
		}
		
		static IEnumerator TrackStateChangeEnumerator()
		{
			UnityEngine.Debug.LogError("Enumerator style stopped");
			yield break;
		}
	}
}
