/// <summary>
/// Gives access to a ParallelBundleUpdateService's download actions and progress objects, with
/// every call checked against IsInitialized. Before initialization each method logs a warning
/// tagged with the runtime type name and does nothing, returning null where a value is expected.
/// After initialization each one passes the call straight to GetBundleUpdateService().
/// </summary>
public class ParallelBundleUpdateServiceController : AbstractBundleUpdateServiceController<EvdaFen.WebService.ParallelBundleUpdateService>
{
    /// <summary>
    /// Marked as a Unity RPC so it can also be called remotely by name, and that path goes through
    /// the same initialization check.
    /// </summary>
    [UnityEngine.RPC]
    public void ActivateInitialDownload()
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute ActivateInitialDownload(), it is not initialized!");
            return;
        }
        GetBundleUpdateService().ActivateInitialDownload();
    }
    
    [UnityEngine.RPC]
    public void ActivateBackgroundDownload()
    {
        if(!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute ActivateBackgroundDownload(), it is not initialized!");
            return;
        }

        GetBundleUpdateService().ActivateBackgroundDownload();
    }
    
    /// <summary>
    /// Tags go to the service unchanged, and a call with no tags still reaches it once initialized.
    /// </summary>
    public void DownloadBundle(params string[] BundleTags)
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute DownloadBundle(), it is not initialized!");
            return;
        }
        
        GetBundleUpdateService().DownloadBundle(BundleTags);
    }
    
    /// <summary>
    /// Unlike DownloadBundle, this returns the service's request object, or null before
    /// initialization, so callers must check for null.
    /// </summary>
    public EvdaFen.WebService.BundleDownloadRequest RequestBundle(params string[] BundleTags)
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute RequestBundle(), it is not initialized!");
            return null;
        }


        return GetBundleUpdateService().RequestBundle(BundleTags);
    }
    
    /// <summary>
    /// This and the getters below return null before initialization, so code that polls progress
    /// early has to handle null.
    /// </summary>
    public EvdaFen.WebService.BundleUpdateServiceSetupProgress GetSetupProgress()
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute GetSetupProgress(), it is not initialized!");
            return null;
        }

        return GetBundleUpdateService().GetSetupProgress();
    }
    
    public EvdaFen.WebService.BundleUpdateServiceCheckForUpdateProgress GetCheckForUpdateProgress()
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute GetCheckForUpdateProgress(), it is not initialized!");
            return null;
        }

        return GetBundleUpdateService().GetCheckForUpdateProgress();
    }
    
    public EvdaFen.WebService.BundleDownloadProgress GetInitialDownloadProgress()
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute GetInitialDownloadProgress(), it is not initialized!");
            return null;
        }

        return GetBundleUpdateService().GetInitialDownloadProgress();
    }
    
    public EvdaFen.WebService.BundleDownloadProgress GetInitialBundleProgress()
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute GetInitialBundleProgress(), it is not initialized!");
            return null;
        }

        return GetBundleUpdateService().GetInitialBundleProgress();
    }
    
    public EvdaFen.WebService.BundleDownloadProgress GetUpdatedBundleProgress()
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute GetUpdatedBundleProgress(), it is not initialized!");
            return null;
        }

        return GetBundleUpdateService().GetUpdatedBundleProgress();
    }

    /// <summary>
    /// Tags are passed to the service unchanged, with the same initialization check as the other
    /// getters.
    /// </summary>
    public EvdaFen.WebService.BundleDownloadProgress GetBundleDownloadProgress(params string[] BundleTags)
    {
        if (!IsInitialized)
        {
            EvdaFen.EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute GetBundleDownloadProgress(), it is not initialized!");
            return null;
        }

        return GetBundleUpdateService().GetBundleDownloadProgress(BundleTags);
    }

}
