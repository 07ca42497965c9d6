/*
 * A concrete tester that creates the service through BundleUpdateService.GetOrCreate and links it
 * to a BundleUpdateServiceDebugger on the same GameObject. The download toggle becomes a check
 * followed by a tag download. The download starts only inside the check's completion callback, and
 * a second wait loop then follows it to completion.
 */
using System;
using System.Collections.Generic;
using EvdaFen.Threading;
using EvdaFen.WebService;
using UnityEngine;

public class BundleUpdateServiceTester : AbstractBundleUpdateServiceTester
{
    public BundleUpdateServiceTester() { }

    protected override object GetDebugger()
    {
        return gameObject.GetComponent<BundleUpdateServiceDebugger>();
    }

    public override BundleUpdateService CreateBundleUpdateService(String BundleUpdateServiceDmName, CheckForUpdateSettings settings, String bundleName = null, Boolean autoSetup = true)
    {
        BundleUpdateService ret = BundleUpdateService.GetOrCreate<BundleUpdateService>(BundleUpdateServiceDmName, settings, bundleName, autoSetup);

        // The service is linked only when the debugger component is present, and the debugger
        // keeps just a weak reference to it.
        BundleUpdateServiceDebugger debugger = gameObject.GetComponent<BundleUpdateServiceDebugger>();
        if (debugger != null)
        {
            debugger.BundleUpdateService = ret;
        }

        return ret;
    }

    protected override void StartDownloadUpdate()
    {
        StartDownloadByTags();
    }


    protected override void OnInit()
    {
    }

    protected override void OnUpdate()
    {
    }


    protected void StartDownloadByTags()
    {
        IsDownloadDone = false;
        // Both flags are cleared so both queued wait loops poll instead of ending at once.
        IsCheckDone = false;
        
        // These static timeouts are set before the check begins.
        BundleUpdateService.ExtractTimeout = 10;
        BundleUpdateService.DownloadTimeout = 10;

        GetBundleUpdateService().CheckForUpdate();

        UIThreadDispatcher.Instance.EnqueueOnMainThread(WaitForCheckComplete(() =>
        {
            List<String> results = GetBundleUpdateService().GetIncompleteTags();
            Results = results.ToArray();

            // Passing NULL is download all
            String[] tags = null;

            if (!String.IsNullOrEmpty(Tag))
            {
                tags = Tag.Split(',');
            }

            // Support empty tags
            if (tags == null || tags.Length == 0 || BundleFileInfo.ContainsTags(results, tags, 1))
            {
                GetBundleUpdateService().DownloadBundle(tags);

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
