using System;
using System.Collections.Generic;

namespace EvdaFen.WebService
{
    /// <summary>
    /// One download chain of the parallel service: takes the next queued bundle file of its accepted
    /// types, downloads it on the download pool and hands it to the extraction manager; once
    /// extracted, the file's md5 goes into the bundle history and the file is complete. Goes on with
    /// the next file until the queues are empty or the stream is deactivated. A failed download or
    /// extraction marks the file in error and leaves it queued, so resuming the download requeues it.
    /// </summary>
    [Serializable]
    public class BundleDownloadStream : IBundleDownloadStream
    {
        public BundleDownloadStream(ParallelBundleUpdateService ParallelBundleUpdateService, List<ParallelBundleUpdateService.BundleTypes> acceptedBundleTypes)
            : base(ParallelBundleUpdateService)
        {
            AcceptedBundleTypes = acceptedBundleTypes;
        }

        protected override void DownloadNextFile()
        {
            var service = ParallelBundleUpdateService;
            if (service == null)
                return;

            BundleFileInfo bfi;
            lock (this)
            {
                if (IsDownloading)
                    return;
                bfi = GetNextBundleFile();
                if (bfi == null)
                {
                    State = ProgressState.Idle;
                    return;
                }
                IsDownloading = true;
                State = ProgressState.Downloading;
            }

            ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Download, () =>
            {
                var finalState = ProgressState.Error;
                try
                {
                    if (service.DownloadBundleFileInfo_Task(bfi))
                    {
                        finalState = ProgressState.Extracting;
                        service.BundleFileExtractionManager.EnqueueBundleFile(bfi, task =>
                        {
                            if (task.State == BundleFileExtractionState.Complete)
                            {
                                service.BundleHistoryInfo.SetOrRemoveMd5(bfi.Name, bfi.Md5);
                                service.DequeueBundleFile(bfi, true, ProgressState.Complete);
                            }
                            else if (task.State == BundleFileExtractionState.Error)
                                service.BundleFileDownloadProgressManager.GetOrCreate(bfi).State = ProgressState.Error;
                        });
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("download of {0} failed: {1}", bfi.Name, e.Message);
                }
                if (finalState == ProgressState.Error)
                    service.BundleFileDownloadProgressManager.GetOrCreate(bfi).State = ProgressState.Error;
                lock (this)
                {
                    IsDownloading = false;
                    State = finalState;
                }
                if (IsActivated)
                    ProceedNextDownload();
            });
        }
    }
}
