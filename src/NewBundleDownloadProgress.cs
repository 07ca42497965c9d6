/*
 * Holds the state of one bundle download: a progress value, start, completion and error callbacks
 * that may be left null, a retry counter and a state that the constructor sets to Queued.
 */
using System;
using UnityEngine;

public class NewBundleDownloadProgress
{
    public enum BundleDownloadState
    {
        Queued,
        Downloading,
        Complete,
        DownloadError,
        Extracting
    }

    public float progress;
    public Action OnStart;
    public Action OnComplete;
    public Action OnError;
    public BundleDownloadState DownloadState;
    public int RetryCount;

    public NewBundleDownloadProgress(Action onStart = null, Action onComplete = null, Action onError = null)
    {
        OnStart = onStart;
        OnComplete = onComplete;
        OnError = onError;

        DownloadState = BundleDownloadState.Queued;
    }
}
