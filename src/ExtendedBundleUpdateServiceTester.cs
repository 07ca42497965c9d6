/*
 * Adds a download-by-type path on top of the tag-based tester. With DownloadByType set, the
 * download toggle runs a check and then asks an ExtendedBundleUpdateService to download bundles of
 * the given Type; otherwise the tag download runs. The service is created through
 * ExtendedBundleUpdateService.GetOrCreate and linked to the debugger in the same way as the base
 * tester.
 */
using System;
using EvdaFen.Threading;
using EvdaFen.WebService;
using UnityEngine;

public class ExtendedBundleUpdateServiceTester : BundleUpdateServiceTester
{
    public string Type;
    public bool DownloadByType;

    public override BundleUpdateService CreateBundleUpdateService(String BundleUpdateServiceDmName, CheckForUpdateSettings settings, String bundleName = null, Boolean autoSetup = true)
    {
        ExtendedBundleUpdateService ret = ExtendedBundleUpdateService.GetOrCreate(BundleUpdateServiceDmName, settings, bundleName, autoSetup);

        BundleUpdateServiceDebugger debugger = gameObject.GetComponent<BundleUpdateServiceDebugger>();
        if (debugger != null)
        {
            debugger.BundleUpdateService = ret;
        }

        return ret;
    }

    protected override void StartDownloadUpdate()
    {
        if (DownloadByType)
        {
            StartDownloadByType();
        }
        else
        {
            base.StartDownloadUpdate();
        }
    }

    protected void StartDownloadByType()
    {
        // Throws before any flag changes if the service is of another type, so no wait loop is
        // started.
        if (!(GetBundleUpdateService() is ExtendedBundleUpdateService))
        {
            throw new InvalidCastException("this is not ExtendedBundleUpdateService");
        }

        // Both flags are cleared so the check loop and the later download loop both poll.
        IsDownloadDone = false;
        IsCheckDone = false;

        GetBundleUpdateService().CheckForUpdate();

        UIThreadDispatcher.Instance.EnqueueOnMainThread(WaitForCheckComplete(() =>
        {
            // An empty Type throws inside the check callback after the check has finished, and no
            // download is requested.
            if (!String.IsNullOrEmpty(Type))
            {
                (GetBundleUpdateService() as ExtendedBundleUpdateService).DownloadBundleByType(Type);

                UIThreadDispatcher.Instance.EnqueueOnMainThread(WaitForDownloadComplete());
            }
            else
            {
                throw new Exception("Tag is not in IncompleteTags");
            }

            UpdateTagReadyState();
        }));
    }
}
