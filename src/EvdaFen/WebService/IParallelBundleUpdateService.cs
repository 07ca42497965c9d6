/*
 * Declares a bundle update service and the handler interfaces it works with. The service sets up,
 * checks for updates, and runs initial and background downloads, with progress snapshots for each
 * phase and readiness queries by bundle tag. Downloads and queries take tags as params arrays, and
 * one download call also takes an order. The handlers define start, failure and completion hooks
 * for setup, the update check and the initial download, plus entering the game.
 */
namespace EvdaFen.WebService
{
    public interface IParallelBundleUpdateService
    {
        void SetLaunchingHandler(IParallelBundleUpdateServiceLaunchingHandler LaunchingHandler);
        void Setup();
        void SetupAsync();
        void ActivateInitialDownload();
        /// <summary>
        /// Overloads with and without a speed limit flag.
        /// </summary>
        void ActivateBackgroundDownload(bool SpeedLimit);
        void ActivateBackgroundDownload();
        BundleUpdateServiceSetupProgress GetSetupProgress();
        BundleUpdateServiceCheckForUpdateProgress GetCheckForUpdateProgress();
        BundleDownloadProgress GetInitialDownloadProgress();
        BundleDownloadProgress GetInitialBundleProgress();
        BundleDownloadProgress GetUpdatedBundleProgress();
        BundleDownloadProgress GetBundleDownloadProgress(params string[] BundleTags);
        /// <summary>
        /// Tags are params, so one or several bundles can be checked in a single call.
        /// </summary>
        bool IsBundleReady(params string[] BundleTags);
        bool IsAllBundleReady();
        void DownloadBundle(params string[] BundleTags);
        void DownloadBundleWithOrder(int Order, params string[] BundleTags);
        void AsyncCheckForUpdate();
        void AsyncCheckInitialBundle();
        void TryCheckForUpdate();
        /// <summary>
        /// RetryCheckForUpdate and ResumeDownload return a bool, unlike TryCheckForUpdate.
        /// </summary>
        bool RetryCheckForUpdate();
        bool ResumeDownload();
        void EnableAutoResumeOnError();
        void DisableAutoResumeOnError();
        bool IsStarted { get; }
        bool IsSetupComplete { get; }
        bool IsCheckForUpdateComplete { get; }
        bool IsBackgroundDownloading { get; }
    }

    public interface IBundleUpdateServiceLaunchingHandler
    {
        void OnSetupStart();
        void OnSetupFailure();
        void OnSetupComplete();
        void OnCheckForUpdateStart();
        void OnCheckForUpdateFailure();
        void OnCheckForUpdateComplete();
    }

    public interface IParallelBundleUpdateServiceLaunchingHandler : IBundleUpdateServiceLaunchingHandler
    {
        /// <summary>
        /// Holds a settable reference to the concrete ParallelBundleUpdateService class rather than
        /// to the interface.
        /// </summary>
        ParallelBundleUpdateService ParallelBundleUpdateService { get; set; }
        void Init();
        void OnInitialDownloadStart();
        void OnInitialDownloadFailure();
        void OnInitialDownloadComplete();
        /// <summary>
        /// Called for the case of too little content to proceed and no internet connection.
        /// </summary>
        void OnNotEnoughContentToProceedAndNoInternetConnection();
        void OnEnterGame();
    }

    public interface ISimplifiedParallelBundleUpdateServiceHandler
    {
        void OnInitStart();
        void OnInitComplete();
    }
}
