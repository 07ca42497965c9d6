/*
 * Callbacks for three bundle update phases, setup, update check and initial download. Each phase
 * has start, failure, complete and float progress hooks, plus hooks for no content while offline
 * and for entering the game.
 */
namespace SellaZo.Services
{
    public interface IOmgBundleUpdateServiceCallback
    {
        void OnSetupStart();
        void OnSetupFailure();
        void OnSetupComplete();
        void OnSetupUpdateProcess(float process);

        void OnCheckForUpdateStart();
        void OnCheckForUpdateFailure();
        void OnCheckForUpdateComplete();
        void OnCheckForUpdateProcess(float process);

        void OnInitialDownloadStart();
        void OnInitialDownloadFailure();
        void OnInitialDownloadComplete();
        void OnInitialDownloadProcess(float process);

        void OnNotEnoughContentToProceedAndNoInternetConnection();
        void OnEnterGame();
    }
}
