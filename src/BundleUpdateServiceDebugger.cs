/*
 * Mirrors the live state of a bundle update service into public fields of a component so it can be
 * watched in the inspector. The service is held through a WeakReference, so this component never
 * keeps it alive. Each frame, Update reads the target and copies its request parameters, tag
 * readiness, progress, version hash and, optionally, its tag and bundle lists. Once the target is
 * gone or was never set, the fields are cleared instead. The non-generic subclass fixes the type
 * to BundleUpdateService.
 */
using System;
using EvdaFen.Net.Datamodel;
using EvdaFen.WebService;
using UnityEngine;

/// <summary>
/// Marked serializable so Unity can show it as a field of the debugger component; every value is
/// text taken from the current request.
/// </summary>
[Serializable]
public class RequestInformation
{
    public String ApplicationVersion;
    public String Platform;
    public String TextureQuality;
    public String ImageQuality;
    public String Tag;
    public String VersionHash;
    public String DomainModel;

}

// This class uses weak reference of BundleUpdateService, that may be released in any time.
public class BundleUpdateServiceDebugger : BundleUpdateServiceDebugger<BundleUpdateService>
{
}

public class BundleUpdateServiceDebugger<TBundleUpdateService> : MonoBehaviour where TBundleUpdateService : BundleUpdateService, new()
{
    /// <summary>
    /// These two gate the list copies, which build new arrays every frame while enabled.
    /// </summary>
    public Boolean TrackBundleList;
    public Boolean TrackTagList;
    public String Tag;
    public String IsTagReady;
    public RequestInformation RequestInformation;
    public BundleUpdateProgress CheckForUpdateProgress;
    public BundleUpdateProgress OverallProgress;
    public BundleUpdateProgress CurrentProgress;
    public String VersionHash;
    public String[] TagsAvailable;
    public BundleFileInfo[] Bundles;

    public TBundleUpdateService BundleUpdateService
    {
        // Yields null when nothing was assigned, when the target was collected, or when the target
        // is not a TBundleUpdateService.
        get { return _bundleUpdateServiceRef.Target as TBundleUpdateService; }
        set { _bundleUpdateServiceRef = new WeakReference(value); }
    }

    /// <summary>
    /// Starts with a null target so the getter works before any assignment.
    /// </summary>
    WeakReference _bundleUpdateServiceRef = new WeakReference(null);

    protected virtual void Update()
    {
        UpdateProgressState();
    }

    protected virtual void UpdateProgressState()
    {
        var bundleUpdateService = BundleUpdateService;
        if (bundleUpdateService != null)
        {
            if (bundleUpdateService.CurrentRequest != null)
            {
                DataModelRequest currentRequest = bundleUpdateService.CurrentRequest;
                // Each parameter missing from the request becomes an empty string. DomainModel
                // uses UpdateServiceDmName for a GeneralBundleUpdateServiceWebService and
                // otherwise the web service's type name.
                RequestInformation = new RequestInformation
                {
                    ApplicationVersion = currentRequest.GetParamValue("app_version") == null ? String.Empty : currentRequest.GetParamValue("app_version").ToString(),
                    Platform = currentRequest.GetParamValue("platform") == null ? String.Empty : currentRequest.GetParamValue("platform").ToString(),
                    TextureQuality = currentRequest.GetParamValue("texture_quality") == null ? String.Empty : currentRequest.GetParamValue("texture_quality").ToString(),
                    ImageQuality = currentRequest.GetParamValue("image_quality") == null ? String.Empty : currentRequest.GetParamValue("image_quality").ToString(),
                    Tag = currentRequest.GetParamValue("tag") == null ? String.Empty : currentRequest.GetParamValue("tag").ToString(),
                    VersionHash = currentRequest.GetParamValue("version_hash") == null ? String.Empty : currentRequest.GetParamValue("version_hash").ToString(),
                    DomainModel = bundleUpdateService.WebService is GeneralBundleUpdateServiceWebService ? (bundleUpdateService.WebService as GeneralBundleUpdateServiceWebService).UpdateServiceDmName : bundleUpdateService.WebService.GetType().ToString()
                };
            }
            else
            {
                // With no request in flight, every request field is null in a fresh instance.
                RequestInformation = new RequestInformation();
            }

            try
            {
                // Readiness is queried only after setup; before that the field is empty, and an
                // exception from the query is shown as its message.
                if (bundleUpdateService.IsSetupComplete)
                {
                    // An empty Tag passes null, otherwise the comma-split tags, so "a,b" asks
                    // about tags a and b.
                    IsTagReady = bundleUpdateService.IsBundleReady(string.IsNullOrEmpty(Tag) ? null : Tag.Split(',')) ? "Yes" : "No";
                }
                else
                {
                    IsTagReady = String.Empty;
                }
            }
            catch (Exception ex)
            {
                IsTagReady = ex.Message;
            }

            OverallProgress = bundleUpdateService.OverallProgress;
            CurrentProgress = bundleUpdateService.CurrentProgress;
            CheckForUpdateProgress = bundleUpdateService.CheckForUpdateProgress;
            VersionHash = bundleUpdateService.GetVersionHash();
            if (TrackTagList)
                TagsAvailable = bundleUpdateService.GetAllTags().ToArray();
            if (TrackBundleList)
                Bundles = bundleUpdateService.GetAllBundleFiles().ToArray();
        }
        else
        {
            // With no live service, the shown fields are cleared or reset to new progress objects.
            RequestInformation = new RequestInformation();
            IsTagReady = String.Empty;
            OverallProgress = new BundleUpdateProgress();
            CurrentProgress = new BundleUpdateProgress();
            VersionHash = null;
            TagsAvailable = null;
            Bundles = null;
        }
    }
}
