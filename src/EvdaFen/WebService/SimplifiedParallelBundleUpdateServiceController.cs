/*
 * Links a ParallelBundleUpdateService to a set of abstract lifecycle callbacks that a concrete
 * controller fills in. On awake it reports OnInitStart. At initialization it registers itself as
 * the service's launching handler, reports OnInitComplete and starts setup asynchronously.
 * ApplySettings gets a service from a name or a web service plus settings, and registers this
 * controller as its handler.
 */
using UnityEngine;

namespace EvdaFen.WebService
{

public abstract class SimplifiedParallelBundleUpdateServiceController : ParallelBundleUpdateServiceController, ISimplifiedParallelBundleUpdateServiceHandler, IParallelBundleUpdateServiceLaunchingHandler
{
    protected SimplifiedParallelBundleUpdateServiceController(){}

    protected override void OnAwake ()
    {
        OnInitStart();
    }

    protected override void OnStart ()
    {
    }

    protected override void OnInit ()
    {
        // Registration comes before OnInitComplete and SetupAsync, so the service already has this
        // handler when setup begins.
        GetBundleUpdateService().SetLaunchingHandler(this);
        OnInitComplete();
        SetupAsync();
    }

    protected override void OnUpdate ()
    {
        
    }

    #region IParallelBundleUpdateServiceLaunchingHandler implementation
        /// <summary>
        /// Filled only through SetParallelBundleUpdateService; ApplySettings does not store the
        /// service it obtains.
        /// </summary>
        public ParallelBundleUpdateService ParallelBundleUpdateService {get;set;}

        public void SetParallelBundleUpdateService (ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            this.ParallelBundleUpdateService = ParallelBundleUpdateService;
        }

        public ParallelBundleUpdateService GetParallelBundleUpdateService ()
        {
            return ParallelBundleUpdateService;
        }

        /// <summary>
        /// Both overloads get the service through GetOrCreate and pass bundleName and autoSetup
        /// through unchanged.
        /// </summary>
        public void ApplySettings(string UpdateServiceDmName, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true)
        {
            ParallelBundleUpdateService bus = 
				BundleUpdateService<ParallelBundleUpdateService>.
                    GetOrCreate(
                    UpdateServiceDmName, 
                    settings, 
                    bundleName, 
                    autoSetup);
            bus.SetLaunchingHandler(this);
        }
        
        public void ApplySettings(EvdaFen.WebService.IUpdateServiceWebService updateServiceWS, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true)
        {
            ParallelBundleUpdateService bus = 
				BundleUpdateService<ParallelBundleUpdateService>.GetOrCreate(
                    updateServiceWS, 
                    settings, 
                    bundleName, 
                    autoSetup);
            bus.SetLaunchingHandler(this);
        }
    #endregion

    #region ISimplifiedParallelBundleUpdateServiceHandler implementation
    public abstract void OnInitStart ();
    public abstract void OnInitComplete ();
    public abstract void OnSetupStart ();
    public abstract void OnSetupFailure ();
    public abstract void OnSetupComplete ();
    public abstract void OnCheckForUpdateStart ();
    public abstract void OnCheckForUpdateFailure ();
    public abstract void OnCheckForUpdateComplete ();
    public abstract void OnInitialDownloadStart ();
    public abstract void OnInitialDownloadFailure ();
    public abstract void OnInitialDownloadComplete ();
    public abstract void OnNotEnoughContentToProceedAndNoInternetConnection ();
    public abstract void OnEnterGame ();
    /// <summary>
    /// Explicit implementation, so the interface's Init reaches the controller's own Init.
    /// </summary>
    void IParallelBundleUpdateServiceLaunchingHandler.Init()
    {
        Init();
    }
    #endregion
}
}
