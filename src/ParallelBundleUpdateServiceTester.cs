/*
 * A test component that builds a ParallelBundleUpdateService and drives it from the Inspector. The
 * new service is handed to a ParallelBundleUpdateServiceDebugger on the same GameObject when one
 * is present. Boolean fields act as one-shot buttons that OnUpdate consumes, and
 * StartDownloadUpdate adds a tag download and activates the download streams.
 */
using UnityEngine;
using EvdaFen.WebService;

public class ParallelBundleUpdateServiceTester : AbstractBundleUpdateServiceTester {

    public string Type;

    public bool ActivateInitialDownload;
    public bool ActivateAllDownload;

    public override BundleUpdateService CreateBundleUpdateService(string BundleUpdateServiceDmName, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true) {

        // The service comes from GetOrCreate rather than a constructor, and the same instance is
        // passed to the debugger and returned.
        ParallelBundleUpdateService bundleUpdateService = ParallelBundleUpdateService.GetOrCreate(BundleUpdateServiceDmName, settings, bundleName, autoSetup);

        ParallelBundleUpdateServiceDebugger debugger = this.gameObject.GetComponent<ParallelBundleUpdateServiceDebugger>();

        // Without a debugger component, the service is still returned and nothing is watched.
        if (debugger != null) {
            debugger.BundleUpdateService = bundleUpdateService;
        }

        return bundleUpdateService;
    }

    public ParallelBundleUpdateService ParallelBundleUpdateService {
        get { return GetBundleUpdateService() as ParallelBundleUpdateService; }
    }


    // Override Methods
    //
    protected override object GetDebugger() {
        return this.gameObject.GetComponent<ParallelBundleUpdateServiceDebugger>();
    }

    protected override void OnInit() {
        
    }

    public bool IsReady {
        get;
        private set;
    }

    protected override void OnUpdate() {

        // The flag is cleared before the call, so ticking the box triggers exactly one activation.
        if (ActivateInitialDownload) {
            ActivateInitialDownload = false;
            ParallelBundleUpdateService.ActivateInitialDownload();
        }

        if (ActivateAllDownload) {
            ActivateAllDownload = false;
            ParallelBundleUpdateService.ActivateBackgroundDownload();
        }

        // IsReady turns true on the first OnUpdate and is never set back.
        if (IsReady == false) {
            IsReady = true;
        }
    }

    /// <summary>
    /// The base steps run first. The tag download is requested only for a non-empty Tag. The
    /// streams are activated in every case.
    /// </summary>
    protected override void StartDownloadUpdate() {

        base.StartDownloadUpdate();

        if (!string.IsNullOrEmpty(Tag)) {
            ParallelBundleUpdateService.DownloadBundle(Tag.Split(','));
        }

        ParallelBundleUpdateService.ActivateDownloadStreams();
    }
}
