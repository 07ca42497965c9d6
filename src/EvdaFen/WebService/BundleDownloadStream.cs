using System;
using System.Collections.Generic;

namespace EvdaFen.WebService
{
    /// <summary>
    /// One download chain of the parallel service: takes the next queued bundle file of its accepted
    /// types, downloads and extracts it on the download pool, marks it complete (or in error) and
    /// goes on with the next one until the queues are empty or the stream is deactivated.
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
                    if (service.DownloadBundleFileInfo_Task(bfi) && service.ExtractBundleFileInfo_Task(bfi))
                        finalState = ProgressState.Complete;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("download of {0} failed: {1}", bfi.Name, e.Message);
                }
                service.DequeueBundleFile(bfi, true, finalState);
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
