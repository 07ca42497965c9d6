using System;
using System.Collections.Generic;
using Amib.Threading;

namespace EvdaFen.WebService
{
    /// <summary>
    /// One download stream of the parallel bundle update service: while activated, it takes the
    /// next queued bundle file of its accepted types, downloads and extracts it on the download
    /// thread pool, takes it off the queue (complete, or in error when a step failed) and goes on
    /// with the next, until no file of its types is queued.
    /// </summary>
    [Serializable]
    public class BundleDownloadStream : IBundleDownloadStream
    {
        public BundleDownloadStream(ParallelBundleUpdateService parallelBundleUpdateService, List<ParallelBundleUpdateService.BundleTypes> acceptedBundleTypes)
            : base(parallelBundleUpdateService)
        {
            AcceptedBundleTypes = acceptedBundleTypes;
            State = ProgressState.Idle;
        }

        public BundleFileInfo CurrentBundleFile { get; private set; }

        protected override void DownloadNextFile()
        {
            if (IsDownloading || ParallelBundleUpdateService == null)
                return;

            BundleFileInfo bfi = GetNextBundleFile();
            CurrentBundleFile = bfi;
            if (bfi == null)
            {
                State = ProgressState.Idle;
                return;
            }

            IsDownloading = true;
            State = ProgressState.Downloading;
            var service = ParallelBundleUpdateService;
            ParallelBundleUpdateServiceThreadManager.GetSmartThreadPool(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Download).QueueWorkItem(() =>
            {
                ProgressState result = ProgressState.Error;
                try
                {
                    if (service.DownloadBundleFileInfo_Task(bfi))
                    {
                        State = ProgressState.Extracting;
                        if (service.ExtractBundleFileInfo_Task(bfi))
                            result = ProgressState.Complete;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    service.DequeueBundleFile(bfi, true, result);
                    CurrentBundleFile = null;
                    IsDownloading = false;
                }
                if (IsActivated)
                    ProceedNextDownload();
                else
                    State = ProgressState.Idle;
            });
        }
    }
}
