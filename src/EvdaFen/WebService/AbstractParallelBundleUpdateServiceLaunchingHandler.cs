/*
 * A base for handlers that react to the stages of a parallel bundle update: setup, update check,
 * initial download, having too little content with no connection, and entering the game. It holds
 * the ParallelBundleUpdateService as a settable property. The old get and set methods are obsolete
 * with the error flag set, so any call to them fails to compile. Subclasses must implement every
 * callback.
 */
using System;
using UnityEngine;

namespace EvdaFen.WebService
{
    public abstract class AbstractParallelBundleUpdateServiceLaunchingHandler : IParallelBundleUpdateServiceLaunchingHandler
    {
        /// <summary>
        /// Nothing in this class assigns it; it must be set from outside before any callback uses
        /// it.
        /// </summary>
        public ParallelBundleUpdateService ParallelBundleUpdateService { get; set; }

        [System.Obsolete("Use getter property ParallelBundleUpdateService instead", true)]
        public ParallelBundleUpdateService GetParallelBundleUpdateService()
        {
            return ParallelBundleUpdateService;
        }

        [System.Obsolete("Use setter property ParallelBundleUpdateService instead", true)]
        public void SetParallelBundleUpdateService(ParallelBundleUpdateService ParallelBundleUpdateService)
        {
            this.ParallelBundleUpdateService = ParallelBundleUpdateService;
        }

        public abstract void Init();
        public abstract void OnSetupStart();
        public abstract void OnSetupFailure();
        public abstract void OnSetupComplete();
        public abstract void OnCheckForUpdateStart();
        public abstract void OnCheckForUpdateFailure();
        public abstract void OnCheckForUpdateComplete();
        public abstract void OnInitialDownloadStart();
        public abstract void OnInitialDownloadFailure();
        public abstract void OnInitialDownloadComplete();

        public abstract void OnNotEnoughContentToProceedAndNoInternetConnection();
        public abstract void OnEnterGame();
    }
}
