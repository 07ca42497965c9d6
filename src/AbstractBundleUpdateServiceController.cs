/*
 * A Unity component that holds inspector settings for a bundle update service, creates the service
 * lazily and gates calls to it behind two steps. Init only raises the private CanInitialize flag.
 * On the next Update, GetBundleUpdateService builds and caches the service, IsInitialized is set
 * and OnInit is queued on the UI thread dispatcher. Setup, SetupAsync, CheckForUpdate and the
 * status members check IsInitialized first: when it is false they log a warning and do nothing or
 * return false, otherwise they forward to the cached service. ApplySettings only rewrites fields,
 * which count once the service is next created, for example after ResetBundleUpdateService.
 */
using UnityEngine;
using RAIN.Core;
using EvdaFen;
using EvdaFen.WebService;
using EvdaFen.Threading;

/// <summary>
/// TBundleUpdateService must derive from BundleUpdateService and have a parameterless constructor,
/// as required by the generic GetOrCreate call in CreateBundleUpdateService.
/// </summary>
public abstract class AbstractBundleUpdateServiceController<TBundleUpdateService> : MonoBehaviour
    where TBundleUpdateService : BundleUpdateService, new()
{
    public BundleUpdateServiceSupportedProject TargetProject = BundleUpdateServiceSupportedProject.Lmg2;
    public BundleUpdateService.TextureQuality TextureQuality = BundleUpdateService.TextureQuality.hd;
    public BundleUpdateService.ImageQuality ImageQuality = BundleUpdateService.ImageQuality._2x;
    public BuildPlatform.Platform Platform = BuildPlatform.Platform.ggl;
    public string VersionHash;
    public string ApplicationVersion;
    public string BundleName;
    public int ExtractTimeout = 10;
    public int DownloadTimeout = 10;
    public int CheckForUpdateTimeout = 30;
    /// <summary>
    /// Used as given only when TargetProject is Lmg2; for any other project GetBundleUpdateService
    /// overwrites it with a derived name on first creation.
    /// </summary>
    public string BundleUpdateServiceDmName = string.Empty;

    /// <summary>
    /// Passed as the autoSetup argument of CreateBundleUpdateService.
    /// </summary>
    public bool AutoSetup;

    /// <summary>
    /// Null until the first successful GetBundleUpdateService call, then reused; cleared only by
    /// ResetBundleUpdateService.
    /// </summary>
    private TBundleUpdateService _bundleUpdateService;

    /// <summary>
    /// Virtual so a subclass can supply the service another way; the default passes name, settings,
    /// bundle name and auto-setup flag unchanged to BundleUpdateService&lt;T&gt;.GetOrCreate.
    /// </summary>
    public virtual TBundleUpdateService CreateBundleUpdateService(string BundleUpdateServiceDmName, CheckForUpdateSettings settings, string bundleName = default(string), bool autoSetup = true)
    {
        return BundleUpdateService<TBundleUpdateService>.GetOrCreate(BundleUpdateServiceDmName, settings, bundleName, autoSetup); ;
    }

    public TBundleUpdateService GetBundleUpdateService()
    {
        // The service is built only once, so later field changes are ignored until a reset. If
        // creation returns null, the next call tries again, and Update retries every frame while
        // CanInitialize is set.
        if (_bundleUpdateService == default(TBundleUpdateService))
        {
            // For Lmg2 the name from the inspector field is kept. Any other project overwrites the
            // field with a name derived from the project, for example
            // "Elvoria_Domain_Model_Lmg2_UpdateService" pattern with that project's name.
            if (TargetProject != BundleUpdateServiceSupportedProject.Lmg2)
            {
                BundleUpdateServiceDmName = string.Format("Elvoria_Domain_Model_{0}_UpdateService", TargetProject.ToString());
            }

            // This will allow the same build to have a different Application version than the one in Player settings
            // will be used for testing purposes. All executions going forward will use the ApplicationVersion instead!
            if (string.IsNullOrEmpty(ApplicationVersion) == false)
            {
                ApplicationDetails.CurrentDetails.ApplicationVersion = ApplicationVersion;
            }

            // Takes a snapshot of the four quality and version fields at creation time.
            var settings = new CheckForUpdateSettings
            {
                Platform = Platform,
                TextureQuality = TextureQuality,
                ImageQuality = ImageQuality,
                VersionHash = VersionHash
            };

            _bundleUpdateService = CreateBundleUpdateService(BundleUpdateServiceDmName, settings, BundleName, AutoSetup);
        }
        return _bundleUpdateService;
    }

    /// <summary>
    /// After this, Init must be called again before any forwarding member works, and the next
    /// GetBundleUpdateService rebuilds the service from the current field values.
    /// </summary>
    public void ResetBundleUpdateService()
    {
        _bundleUpdateService = default(TBundleUpdateService);
        CanInitialize = false;
        IsInitialized = false;
    }

    /// <summary>
    /// Set to true by Update once the service exists. ResetBundleUpdateService clears it.
    /// </summary>
    public bool IsInitialized { get; protected set; }

    /// <summary>
    /// This overload takes ints so enum values can travel over RPC, and casts each one straight to
    /// its enum type before delegating.
    /// </summary>
    [RPC]
    public void ApplySettings(int targetProject, int textureQuality, int imageQuality, int platform, string versionHash, string applicationVersion, string bundleName, int extractTimeout, int downloadTimeout, int checkForUpdateTimeout, string bundleUpdateServiceDmName, bool autoSetup)
    {
        ApplySettings((BundleUpdateServiceSupportedProject)targetProject, (BundleUpdateService.TextureQuality)textureQuality, (BundleUpdateService.ImageQuality)imageQuality, (BuildPlatform.Platform)platform, versionHash, applicationVersion, bundleName, extractTimeout, downloadTimeout, checkForUpdateTimeout, bundleUpdateServiceDmName, autoSetup);
    }

    /// <summary>
    /// Assigns fields only and leaves any cached service untouched.
    /// </summary>
    public void ApplySettings(BundleUpdateServiceSupportedProject targetProject, BundleUpdateService.TextureQuality textureQuality, BundleUpdateService.ImageQuality imageQuality, BuildPlatform.Platform platform, string versionHash, string applicationVersion, string bundleName, int extractTimeout, int downloadTimeout, int checkForUpdateTimeout, string bundleUpdateServiceDmName, bool autoSetup)
    {
        TargetProject = targetProject;
        TextureQuality = textureQuality;
        ImageQuality = imageQuality;
        Platform = platform;
        VersionHash = versionHash;
        ApplicationVersion = applicationVersion;
        BundleName = bundleName;
        ExtractTimeout = extractTimeout;
        DownloadTimeout = downloadTimeout;
        CheckForUpdateTimeout = checkForUpdateTimeout;
        BundleUpdateServiceDmName = bundleUpdateServiceDmName;
        AutoSetup = autoSetup;
    }

    [RPC]
    public void Init()
    {
        // A second Init is refused in two cases: initialization has finished, or it was requested
        // and Update has not yet completed it.
        if (IsInitialized)
        {
            EvdaFenDebugTrace.TaggedWarning(GetType().Name, "Cannot proceed another Init() call, service is already initialized?");
            return;
        }
        if (CanInitialize)
        {
            EvdaFenDebugTrace.TaggedWarning(GetType().Name, "Cannot proceed another Init() call, another Init() process is still running?");
            return;
        }

        // The real work is deferred to Update, which waits for this flag.
        CanInitialize = true;
    }

    protected virtual void OnInit()
    {
    }

    /// <summary>
    /// Update is the only place that sets IsInitialized. It does so at most once per reset, on the
    /// first frame in which a service is available.
    /// </summary>
    void Update()
    {
        // wait for project config calls to finish and setup Application settings
        if (CanInitialize)
        {
            var service = GetBundleUpdateService();

            // fork out!
            if (service == default(TBundleUpdateService)) return;

            // IsInitialized is set before OnInit is queued, so later frames never queue OnInit a
            // second time.
            if (IsInitialized == false)
            {
                IsInitialized = true;
                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>OnInit());
            }
        }

        // Queued every frame, even before Init or while no service exists.
        UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                                        OnUpdate());
    }

    protected virtual void OnUpdate()
    {
    }

    void Awake()
    {
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }

    void Start()
    {
        OnStart();
    }

    protected virtual void OnStart()
    {
    }

    [RPC]
    public void Setup()
    {
        if (IsInitialized == false)
        {
            EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute Setup(), it is not initialized!");
            return;
        }

        // In the code shown, IsInitialized is true only after the service was cached, so this
        // returns the existing instance and does not create one.
        var b = GetBundleUpdateService();
        b.Setup();
    }

    [RPC]
    public void SetupAsync()
    {
        if (IsInitialized == false)
        {
            EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute SetupAsync(), it is not initialized!");
            return;
        }

        var b = GetBundleUpdateService();
        b.SetupAsync();
    }

    [RPC]
    public void CheckForUpdate()
    {
        if (IsInitialized == false)
        {
            EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute CheckForUpdate(), it is not initialized!");
            return;
        }

        var b = GetBundleUpdateService();
        b.CheckForUpdate();
    }

    /// <summary>
    /// Each read while uninitialized logs a warning and returns false, so polling this every frame
    /// logs on every frame.
    /// </summary>
    public bool IsSetupComplete
    {
        get {
            if (IsInitialized == false)
            {
                EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute IsSetupComplete, it is not initialized!");
                return false;
            }

            var b = GetBundleUpdateService();
            return b.IsSetupComplete;
        }
    }

    public bool IsCheckForUpdateComplete
    {
        get {
            if (IsInitialized == false)
            {
                EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute IsCheckForUpdateComplete, it is not initialized!");
                return false;
            }

            var b = GetBundleUpdateService();
            return b.IsCheckForUpdateComplete;
        }
    }

    /// <summary>
    /// The tags are forwarded unchanged to the service's IsBundleReady.
    /// </summary>
    public bool IsBundleReady(params string[] BundleTags)
    {
        if (IsInitialized == false)
        {
            EvdaFenDebugTrace.TaggedWarning(GetType().Name, "cannot execute IsBundleReady(), it is not initialized!");
            return false;
        }

        var b = GetBundleUpdateService();
        return b.IsBundleReady(BundleTags);
    }

    /// <summary>
    /// Stays true from Init until ResetBundleUpdateService, even after initialization, so Update
    /// calls GetBundleUpdateService on every frame and gets the cached instance each time.
    /// </summary>
    private bool CanInitialize;
}
