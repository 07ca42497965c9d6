/*
 * Drives a bundle update service by hand from inspector fields. Each boolean works as a one-shot
 * button that Update clears and then acts on, and string fields show the outcome. A check calls
 * the service's CheckForUpdate and hands a waiting coroutine to the main-thread dispatcher. That
 * coroutine polls the progress state each frame and, on completion, copies the incomplete tags
 * into Results and refreshes IsBundleReady. IsCheckDone and IsDownloadDone are the flags shared
 * between the start methods and the wait loops, so a start method must clear its flag before the
 * loop is queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvdaFen.Threading;
using EvdaFen.WebService;
using UnityEngine;
using EvdaFen;

public abstract class AbstractBundleUpdateServiceTester : AbstractBundleUpdateServiceController<BundleUpdateService>
{
    #region Public & Protected members
    // Actions
    public string Tag;
    public bool Setup;
    public bool CheckForUpdate;
    public bool DownloadUpdate;
    public bool CheckTag;
    public bool Reset;
    public string[] Results;

    // Result
    public string IsBundleReady;

    /// <summary>
    /// Both start true, so a wait loop queued without first clearing its flag never enters its body
    /// and ends at once.
    /// </summary>
    protected bool IsCheckDone = true;
    protected bool IsDownloadDone = true;
    #endregion

    protected AbstractBundleUpdateServiceTester() { }

    protected abstract object GetDebugger();

    protected virtual void Start()
    {   
        // ApplicationVersion is filled in only when it is empty; if reading the current
        // application details throws, "1.0.0" is used instead.
        if (string.IsNullOrEmpty(ApplicationVersion))
        {
            try
            {
                ApplicationVersion = ApplicationDetails.CurrentDetails.ApplicationVersion;
            }
            catch (Exception)
            {
                ApplicationVersion = "1.0.0";
            }
        }
    }

    /// <summary>
    /// Each flag is reset before its action runs, so one toggle triggers one call even if the
    /// action throws. When several flags are set in the same frame, they run in the order reset,
    /// setup, check, download, tag check.
    /// </summary>
    protected virtual void Update()
    {
        if (Reset)
        {
            Reset = false;
            ResetBundleUpdateService();
        }

        if (Setup)
        {
            Setup = false;
            SetupBundleUpdateService();
        }

        if (CheckForUpdate)
        {
            CheckForUpdate = false;
            StartCheckForUpdate();
        }

        if (DownloadUpdate)
        {
            DownloadUpdate = false;
            StartDownloadUpdate();
        }

        if (CheckTag)
        {
            CheckTag = false;
            UpdateTagReadyState();
        }
    }

    protected virtual void UpdateTagReadyState()
    {
        try
        {
            // An empty Tag passes null, otherwise the comma-split list. For example, Tag "a,b"
            // gives "a,b is ready" or "a,b is not ready", and an empty Tag gives "all bundles are
            // ready" or "all bundles are not ready".
            IsBundleReady = (string.IsNullOrEmpty(Tag) ? "all bundles are " : Tag + " is ") + (!GetBundleUpdateService().IsBundleReady(string.IsNullOrEmpty(Tag) ? null : Tag.Split(',')) ? "not ready" : "ready");
        }
        catch (Exception e)
        {
            // Any exception from the readiness query is shown in IsBundleReady as its message and
            // also logged.
            IsBundleReady = e.Message;
            Debug.LogException(e);
        }
    }

    protected virtual void SetupBundleUpdateService()
    {
        GetBundleUpdateService().SetupAsync();
    }

    protected virtual void StartCheckForUpdate()
    {
        // The flag is cleared before the wait loop is queued, so the loop keeps polling until the
        // check reaches CheckComplete or Error.
        IsCheckDone = false;
        GetBundleUpdateService().CheckForUpdate();

        UIThreadDispatcher.Instance.EnqueueOnMainThread(
            WaitForCheckComplete(() =>
            {
                List<string> results = GetBundleUpdateService().GetIncompleteTags();
                Results = results.ToArray();
                UpdateTagReadyState();
            }
        ));
    }

    protected virtual void StartDownloadUpdate()
    {
        // This only copies the timeouts onto the static BundleUpdateService settings;
        // BundleUpdateServiceTester overrides it to run a check followed by a download.
        BundleUpdateService.ExtractTimeout = ExtractTimeout;
        BundleUpdateService.DownloadTimeout = DownloadTimeout;
        BundleUpdateService.CheckForUpdateTimeout = CheckForUpdateTimeout;
    }

    protected virtual IEnumerator WaitForCheckComplete(Action completeCallback)
    {
        while (!IsCheckDone)
        {
            if (GetBundleUpdateService() != null)
            {
                // SetupComplete, Checking and Verifying keep waiting. CheckComplete ends the loop
                // and runs the callback, while Error ends it without the callback. Any unlisted
                // state keeps the loop going.
                switch (GetBundleUpdateService().CheckForUpdateProgress.State)
                {
                    case BundleUpdateProgressState.SetupComplete:
                    case BundleUpdateProgressState.Checking:
                    case BundleUpdateProgressState.Verifying:
                        break;
                    case BundleUpdateProgressState.CheckComplete:
                        IsCheckDone = true;
                        completeCallback();
                        break;
                    case BundleUpdateProgressState.Error:
                        IsCheckDone = true;
                        break;
                }
            }

            // Polls once per frame.
            yield return new WaitForEndOfFrame();
        }
    }

    protected virtual IEnumerator WaitForDownloadComplete()
    {
        while (!IsDownloadDone)
        {
            if (GetBundleUpdateService() != null)
            {
                // Refreshes IsBundleReady every frame so the inspector follows the download as it
                // happens.
                UpdateTagReadyState();

                // UpdateComplete and Error both end the loop; the listed in-progress states and
                // any unlisted state keep it polling.
                switch (GetBundleUpdateService().CurrentProgress.State)
                {
                    case (BundleUpdateProgressState.Checking):
                    case (BundleUpdateProgressState.Verifying):
                    case (BundleUpdateProgressState.Processing):
                    case (BundleUpdateProgressState.Downloading):
                    case (BundleUpdateProgressState.Extracting):
                        break;
                    case (BundleUpdateProgressState.UpdateComplete):
                        IsDownloadDone = true;
                        break;
                    case (BundleUpdateProgressState.Error):
                        IsDownloadDone = true;
                        break;
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }
}
