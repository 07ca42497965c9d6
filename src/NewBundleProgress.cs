using System;
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Per-tag progress record; callers set all fields directly.
/// </summary>
public class NewBundleProgress
{ 
    public Action OnComplete;
    public Action OnError;
    public Action OnProgressChanged;

    public string BundleTag = string.Empty;
    public string BundleFileInfoName = string.Empty;

    public bool ShowErrorAlert;
    /// <summary>
    /// Lets callers make sure the completion or error callback runs only once.
    /// </summary>
    public bool ExcutedCallback = false;
    public int RetryCount;

    public Stopwatch sw = new Stopwatch();
    // no contructors - variables to be use set manually, as of now
}
