/*
 * Queues downloaded bundle archives, extracts them into the streaming-assets folder on worker
 * threads, and reports progress through per-task callbacks. EnqueueBundleFile adds a deduplicated,
 * sorted task and triggers ExtractNextBundleFile on the extract thread channel. That method claims
 * a worker slot and the first queued task matching an accepted bundle type, then runs
 * ExtractBundleFile2. Every finished task, whether it completed or failed, passes through
 * FinalizeTask, which frees the slot and triggers the next extraction. The task list and worker
 * count are guarded by a lock on the list, and each task's progress fields by a lock on the task
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Amib.Threading;
using EvdaFen.IO;
using EvdaFen.IO.Compression;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ZipProgressEventType = Ionic.Zip.ZipProgressEventType;

namespace EvdaFen.WebService
{
	/// <summary>
	/// Hands out extraction work with at most MaxExtractionWorker tasks running at once.
	/// </summary>
	public class BundleFileExtractionManager
	{
		public Action<string> LogCallbackHandler;

		/// <summary>
		/// Static, so it counts finalized tasks across all managers, failed ones included.
		/// </summary>
		public static int TotalExtracted = 0;

		private ParallelBundleUpdateService ParallelBundleUpdateService;
		protected BundleUpdateServiceDebugLogger Debug;
		
		/// <summary>
		/// The order of this list sets the priority: a queued task of an earlier type is picked
		/// before any task of a later type.
		/// </summary>
		private List<ParallelBundleUpdateService.BundleTypes> AcceptedBundleTypes;
		private BundleFileExtractionTaskComparer TasksComparer;

		public BundleFileExtractionManager(ParallelBundleUpdateService ParallelBundleUpdateService, List<ParallelBundleUpdateService.BundleTypes> AcceptedBundleTypes,  int MaxExtractionWorker = 1)
		{
			this.ParallelBundleUpdateService = ParallelBundleUpdateService;
			Debug = new BundleUpdateServiceDebugLogger(this);

			// Clamps the limit to at least one worker, so passing 0 or a negative value still
			// allows one extraction.
			this.MaxExtractionWorker = Math.Max(1, MaxExtractionWorker);
			ExtractionWorkerCount = 0;

			BundleFileExtractionTasks = new List<BundleFileExtractionTask>();

			this.AcceptedBundleTypes = AcceptedBundleTypes;
			TasksComparer = new BundleFileExtractionTaskComparer(ParallelBundleUpdateService);
		}


		public void CustomLog(string msg)
		{
			if (LogCallbackHandler != null)
				LogCallbackHandler(msg);
		}

		public int MaxExtractionWorker = 1;

		private int ExtractTimeout { get { return BundleUpdateService.ExtractTimeout; } }
		private int CopyAndMoveTimeout { get { return BundleUpdateService.CopyAndMoveTimeout; } }

		public int ExtractionWorkerCount { get; private set; }

		public List<BundleFileExtractionTask> BundleFileExtractionTasks { get; private set; }

		/// <summary>
		/// Static, so every manager opens archives with the same inflater.
		/// </summary>
		public static InflateMethod InflateMethod = InflateMethod.TinyInflater;

		/// <summary>
		/// A name already in the list, in any state up to finalization, adds nothing, but the
		/// trigger at the end still runs.
		/// </summary>
		public void EnqueueBundleFile(BundleFileInfo BundleFileInfo, Action<BundleFileExtractionTask> OnProgress = null)
		{
			lock(BundleFileExtractionTasks)
			{
				CustomLog("BFEM:Enqueued For extraction:"+BundleFileInfo.Name);
				if (!BundleFileExtractionTasks.Any(task => task.BundleFileInfo.Name == BundleFileInfo.Name))
				{
					CustomLog("BFEM:Task added for extraction:"+BundleFileInfo.Name);
					
					var test = ParallelBundleUpdateService.GetTempPath(BundleFileInfo.Name);
					// A missing archive is only logged; the task is still queued, and it reaches
					// OnError when opening the archive throws.
					if (!File.Exists(test))
					{
						CustomLog("BFEM:Error Task(Does not exists!!!):"+BundleFileInfo.Name);
					}

					var task = new BundleFileExtractionTask(BundleFileInfo, ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(BundleFileInfo, null), OnProgress);
					task.State = BundleFileExtractionState.Queued;
					BundleFileExtractionTasks.Add(task);
					// Re-sorting after each add keeps the list in comparer order, which decides
					// the pick among tasks of the same type.
					BundleFileExtractionTasks.Sort(TasksComparer);
				}
			}

			TriggerExtractNextBundleFile();
		}

		/// <summary>
		/// Returns a snapshot array built under the list lock, so callers can iterate it while
		/// workers change the list.
		/// </summary>
		public BundleFileDownloadProgress[] ProcessingBundleProgress
		{ 
			get 
			{
				lock(BundleFileExtractionTasks)
					return BundleFileExtractionTasks.Where(task => task.State == BundleFileExtractionState.Extracting || task.State == BundleFileExtractionState.Moving).Select(task => task.BundleFileDownloadProgress).ToArray();
			}
		}

		public void TriggerExtractNextBundleFile()
		{
			ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Extract, ExtractNextBundleFile, WorkItemPriority.Lowest);
		}

		

		private void ExtractNextBundleFile()
		{
			// This first check skips taking the lock when all slots are busy; it is repeated
			// inside the lock because another thread may take the last slot in between.
			if (ExtractionWorkerCount < MaxExtractionWorker)
			{
				BundleFileExtractionTask task = null;
				lock(BundleFileExtractionTasks)
				{
					if (ExtractionWorkerCount >= MaxExtractionWorker)
						return;

					foreach (var btype in AcceptedBundleTypes)
					{
						var typeStr = btype.ToString().ToLower();
							
						task = BundleFileExtractionTasks
							.FirstOrDefault(candidate => { lock(candidate) return candidate.State == BundleFileExtractionState.Queued && candidate.BundleFileInfo.ContainsType(typeStr);} );
						if (task != null)
						{
							// The slot is claimed and the task is marked Extracting inside the
							// list lock, so two threads cannot pick the same task.
							ExtractionWorkerCount++;
							lock (task) task.State = BundleFileExtractionState.Extracting;

							// Extraction runs after the list lock is released, so enqueuing and
							// progress reads are not blocked by it.
							break;
						}
					}
				}

				if (task != null)
					ExtractBundleFile2(task);
			}
		}

		/// <summary>
		/// Extracts entries one by one straight into the streaming-assets folder, replacing any
		/// existing file for each entry.
		/// </summary>
		private void ExtractBundleFile2(BundleFileExtractionTask task)
		{
			var tempDownloadPath = ParallelBundleUpdateService.GetTempPath(task.BundleFileInfo.Name);
			CustomLog("Trying to extract:"+tempDownloadPath);

			Stopwatch sw = null;

			try
			{
				ExtractProgress(null, null, task);

				Stopwatch swTotal = Stopwatch.StartNew();

				using (var zip = ZipFileFactory.Read(InflateMethod, tempDownloadPath))
				{
					zip.BufferSize = BundleUpdateService.ZipBufferSize;
					task.TotalEntries = zip.Entries.Count;
					task.TotalExtracted = 0;

					var tempExtractPath = StoragePath.Instance.StreamingAssetsPath;
					int addTimes = task.TotalEntries;

					foreach (var entry in zip.Entries)
					{
						// Entries are checked one at a time, so entries before a rejected one are
						// already written when the IOException ends the loop.
						if (!IsInsideFolder(tempExtractPath, entry.FileName))
							throw new IOException(string.Format("Entry '{0}' resolves outside of '{1}'", entry.FileName, tempExtractPath));

						var targetExtractPath = StoragePath.Instance.GetStreamingAssetsPath(entry.FileName);

						sw = Stopwatch.StartNew();

						// An existing target is deleted before extraction. If deletion fails, the
						// code logs a warning and sleeps one second; once the per-entry stopwatch
						// passes 1000 ms, it rethrows, and the task ends in OnError.
						while (File.Exists(targetExtractPath))
						{
							try
							{
								File.Delete(targetExtractPath);
							}
							catch (Exception e)
							{
									Debug.LogWarning("Cannot delete file '{0}', file possibly locked, will retry in {2} milliseconds:\n{1}", targetExtractPath, e.ToString(), ExtractTimeout);
									System.Threading.Thread.Sleep(1000);

									if (sw.ElapsedMilliseconds > 1000l)
									{
										sw.Stop();
										Debug.LogError("Cannot delete file '{0}', file possibly locked and retried failed for over {2} milliseconds:\n{1}", targetExtractPath, e.ToString(), sw.ElapsedMilliseconds);
									Console.WriteLine("Throw error because cannot delete:"+e.Message);
										throw;
									}

							}

						}


						sw.Stop();

						try
						{
							entry.Extract(tempExtractPath);
						}

						catch (Exception e)
						{
							Console.WriteLine("Extraction error:"+e.Message);
							throw;
						}

						ExtractProgress(null, null, task);
						task.TotalExtracted++;
						addTimes--;
					}


					// Reports the move phase at 100% (count of count) because entries were written
					// in place, with no separate copy step.
					MoveProgress(zip.Entries.Count, zip.Entries.Count, task);
				}

				swTotal.Stop();

				try
				{
					// The read-only flag is cleared first because File.Delete throws on a
					// read-only file; any failure here is ignored, and the task still completes.
					var test7z = File.GetAttributes(tempDownloadPath);

					if ((test7z & FileAttributes.ReadOnly) > 0)
						File.SetAttributes(tempDownloadPath, FileAttributes.Normal);

					File.Delete(tempDownloadPath);
				}

				catch (Exception e)
				{
				}

				OnComplete(task);

				CustomLog("Extraction Done:"+tempDownloadPath);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.Log("Exception unzip:"+tempDownloadPath);
				UnityEngine.Debug.Log("Unzip exception happened!!!:"+e.Message);
				OnError(task, e);
			}
		}

		/// <summary>
		/// Synchronous, with no task or progress: extracts into a "&lt;name&gt;.tmp" folder under
		/// the temp path and stops there, without copying into streaming assets.
		/// </summary>
		public void ExtractBundleFile(BundleFileInfo bfi)
		{
			var tempDownloadPath = ParallelBundleUpdateService.GetTempPath(bfi.Name);
			if (File.Exists(tempDownloadPath))
			{
				try
				{
					var tempExtractPath = ParallelBundleUpdateService.GetTempPath(string.Format("{0}.tmp", bfi.Name));
					// Empties an existing temp folder, clearing read-only flags on files, so files
					// left from an earlier run do not mix with this extraction.
					if (Directory.Exists(tempExtractPath))
					{
						var directory = new DirectoryInfo(tempExtractPath);
						foreach (var file in directory.GetFiles())
						{
							if ((file.Attributes & FileAttributes.ReadOnly) > 0)
								File.SetAttributes(file.FullName, FileAttributes.Normal);

							file.Delete();
						}

						foreach (var miniDir in directory.GetDirectories())
							miniDir.Delete(true);
					}
					Directory.CreateDirectory(tempExtractPath);

					var totalEntries = ExtractAll(tempDownloadPath, tempExtractPath);

					int totalFiles2 = Directory.GetFiles(tempExtractPath, "*", SearchOption.AllDirectories).Length;

					// A zero file count after extraction is only logged; the archive is still
					// deleted below.
					if (totalFiles2 == 0)
						UnityEngine.Debug.LogError("Unable to extract?!?!?!?:" + tempExtractPath);

					try
					{
						var test7z = File.GetAttributes(tempDownloadPath);

						if ((test7z & FileAttributes.ReadOnly) > 0)
							File.SetAttributes(tempDownloadPath, FileAttributes.Normal);

						File.Delete(tempDownloadPath);
					}
					catch (Exception e)
					{
					}
				}
				catch (Exception e)
				{
					UnityEngine.Debug.Log("ExtractBundleFile:Extract problem:" + e.Message);
				}
			}
			else
				UnityEngine.Debug.Log("Unable to find the file for extraction");
		}


		/// <summary>
		/// Two-phase variant: it extracts into a temp folder, then copies into streaming assets
		/// while reporting move progress.
		/// </summary>
		private void ExtractBundleFile(BundleFileExtractionTask task)
		{
			var tempDownloadPath = ParallelBundleUpdateService.GetTempPath(task.BundleFileInfo.Name);
			try
			{
				ExtractProgress(null, null, task);

				var tempExtractPath = ParallelBundleUpdateService.GetTempPath(string.Format("{0}.tmp", task.BundleFileInfo.Name));
				

				if (Directory.Exists(tempExtractPath))
				{
					var directory = new DirectoryInfo(tempExtractPath);
					foreach (var file in directory.GetFiles())
					{
						if ((file.Attributes & FileAttributes.ReadOnly) > 0)
							File.SetAttributes(file.FullName, FileAttributes.Normal);

						file.Delete();
					}

					foreach (var miniDir in directory.GetDirectories())
						miniDir.Delete(true);
				}
				Directory.CreateDirectory(tempExtractPath);

				var totalEntries = ExtractAll(tempDownloadPath, tempExtractPath, task);

				int totalMoved = 0;
				// totalMoved is passed by ref, so its final value feeds the closing MoveProgress
				// call even if the callback was never invoked.
				ParallelBundleUpdateService.CopyDirectoriesAndFiles(tempExtractPath, StoragePath.Instance.StreamingAssetsPath, ref totalMoved, totalEntries, (totalMoved_, totalFiles) =>
				{
					MoveProgress(totalMoved_, totalFiles, task);
				});

				MoveProgress(totalMoved, totalEntries, task);
				try
				{var test7z = File.GetAttributes(tempDownloadPath);

					if ((test7z & FileAttributes.ReadOnly) > 0)
						File.SetAttributes(tempDownloadPath, FileAttributes.Normal);

					File.Delete(tempDownloadPath);
				}
				catch (Exception e)
				{
				}
				try
				{
					// Cleanup failures for the archive and temp folder are swallowed, so they
					// never turn a successful copy into an error.
					Directory.Delete(tempExtractPath, true);
				}
				catch (Exception e)
				{
				}

				UnityEngine.Debug.Log("Extract bundle task done!!!!!!!!!!!!!");
				OnComplete(task);
			}
			catch (Exception e)
			{
				OnError(task, e);
			}
		}

		/// <summary>
		/// Returns the archive's entry count, and reports per-entry progress only when a task is
		/// given.
		/// </summary>
		private int ExtractAll(string tempDownloadPath, string tempExtractPath, BundleFileExtractionTask task = null)
		{
			UnityEngine.Debug.Log("Extract all");
			var entryCount = 0;

			var sw = Stopwatch.StartNew();
			using (var zip = ZipFileFactory.Read(InflateMethod, tempDownloadPath))
			{
				zip.BufferSize = BundleUpdateService.ZipBufferSize;

				if (task != null)
				{
					zip.ExtractProgress += (obj, evt) =>
					{
						ExtractProgress(obj, evt, task);
					};
				}

				// Every entry is validated before ExtractAll runs, so an archive with one escaping
				// entry extracts nothing.
				foreach (var entry in zip.Entries)
				{
					if (!IsInsideFolder(tempExtractPath, entry.FileName))
						throw new IOException(string.Format("Entry '{0}' resolves outside of '{1}'", entry.FileName, tempExtractPath));
				}

				zip.ExtractAll(tempExtractPath);

				entryCount = zip.Entries.Count;
			}
			sw.Stop();
			UnityEngine.Debug.Log("Extract Time:"+(task != null ? task.BundleFileInfo.Name : tempDownloadPath)+":"+sw.ElapsedMilliseconds+":"+sw.ElapsedTicks);
			return entryCount;
		}

		/// <summary>
		/// Normalizes the base to a full path ending in one separator, then checks the resolved
		/// entry path has it as prefix. Example: base "/data/sa" and entry "../x" resolve to
		/// "/data/x", which does not start with "/data/sa/", so the result is false. The trailing
		/// separator also rejects "/data/sa2/x". The comparison is ordinal.
		/// </summary>
		private static bool IsInsideFolder(string baseFolder, string entryName)
		{
			var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var targetPath = Path.GetFullPath(Path.Combine(basePath, entryName ?? string.Empty));
			return targetPath.StartsWith(basePath, StringComparison.Ordinal);
		}

		/// <summary>
		/// With null event args, it only sets the Extracting state; with zip events, it copies the
		/// library's entry counts into the task.
		/// </summary>
		private void ExtractProgress(object sender, ExtractProgressEventArgs e, BundleFileExtractionTask task)
		{
			lock (task)
			{
				if (e != null)
				{
					if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry || e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
					{
						task.TotalEntries = e.EntriesTotal;
						task.TotalExtracted = e.EntriesExtracted;
					}
				}
				task.State = BundleFileExtractionState.Extracting;
			}
			if (task.OnProgress != null)
				task.OnProgress(task);

			// A positive ExtractTimeout makes every progress call sleep, which throttles
			// extraction by that many milliseconds per call.
			if (ExtractTimeout > 0)
				System.Threading.Thread.Sleep(ExtractTimeout);
		}

		private void MoveProgress(int totalMoved, int totalFiles, BundleFileExtractionTask task)
		{
			lock (task)
			{
				task.TotalEntries = totalFiles;
				task.TotalMoved = totalMoved;
				task.State = BundleFileExtractionState.Moving;
			}
			if (task.OnProgress != null)
				task.OnProgress(task);

			// The same throttling applies in the move phase, using CopyAndMoveTimeout.
			if (CopyAndMoveTimeout > 0)
				System.Threading.Thread.Sleep(CopyAndMoveTimeout);
		}

		private void OnComplete(BundleFileExtractionTask task)
		{
			lock(task)
				task.State = BundleFileExtractionState.Complete;

			FinalizeTask(task);
		}

		private void OnError(BundleFileExtractionTask task, Exception exception)
		{
			lock(task)
			{
				task.State = BundleFileExtractionState.Error;
				task.Exception = exception;
			}

			FinalizeTask(task);
		}

		/// <summary>
		/// Exceptions from the callback are caught and logged, so the removal and slot release
		/// below always run. The task leaves the list only here, which is what lets the same name
		/// be enqueued again.
		/// </summary>
		private void FinalizeTask(BundleFileExtractionTask task)
		{
			TotalExtracted++;

			if (task.OnProgress != null)
			{
				try
				{
					task.OnProgress(task);
				}
				catch (Exception exception)
				{
					Debug.LogWarning(exception.ToString(), exception);
				}
			}

			lock(BundleFileExtractionTasks)
			{
				BundleFileExtractionTasks.Remove(task);
				ExtractionWorkerCount--;
			}
			// Starting the next extraction after the slot is freed keeps the queue draining
			// without any outside caller.
			TriggerExtractNextBundleFile();
		}
	}

	/// <summary>
	/// Progress fields and State are written under a lock on the task instance, and readers in the
	/// manager take the same lock.
	/// </summary>
	public class BundleFileExtractionTask
	{
		public Exception Exception;

		public int TotalEntries;
		public int TotalExtracted;
		public int TotalMoved;

		/// <summary>
		/// Invoked after each progress change and once more at finalization, outside the task lock.
		/// </summary>
		public System.Action<BundleFileExtractionTask> OnProgress { get; private set; }
		public BundleFileInfo BundleFileInfo { get; private set; }
		public BundleFileDownloadProgress BundleFileDownloadProgress { get; private set; }

		public BundleFileExtractionState State;

		public BundleFileExtractionTask(BundleFileInfo BundleFileInfo, BundleFileDownloadProgress BundleFileDownloadProgress, Action<BundleFileExtractionTask> OnProgress = null)
		{
			State = BundleFileExtractionState.Idle;
			this.BundleFileInfo = BundleFileInfo;
			this.BundleFileDownloadProgress = BundleFileDownloadProgress;
			this.OnProgress = OnProgress;

			Exception = null;

			TotalEntries = 0;
			TotalExtracted = 0;
			TotalMoved = 0;
		}
	}
}
