/*
 * Extension methods that let a launching handler attach itself to the ParallelBundleUpdateService
 * that GetOrCreate returns. That service is looked up either by update service name or by a web
 * service object. Settings, bundle name and autoSetup are passed through unchanged.
 */
using System.Collections.Generic;

using UnityEngine;

using EvdaFen.Threading;

using UnityCoroutine = System.Collections.IEnumerator;

namespace EvdaFen.WebService {
    public static class IParallelBundleUpdateServiceLaunchingHandlerExtensions {

        public static void ApplySettings(this IParallelBundleUpdateServiceLaunchingHandler launchingHandler, string UpdateServiceDmName, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true) {

            ParallelBundleUpdateService bundleUpdateService = ParallelBundleUpdateService.GetOrCreate(UpdateServiceDmName, settings, bundleName, autoSetup);
            // The handler is set only after GetOrCreate returns, so it is attached to the instance
            // that GetOrCreate returned.
            bundleUpdateService.SetLaunchingHandler(launchingHandler);
        }

        public static void ApplySettings(this IParallelBundleUpdateServiceLaunchingHandler launchingHandler, IUpdateServiceWebService updateServiceWS, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true) {

            ParallelBundleUpdateService bundleUpdateService = ParallelBundleUpdateService.GetOrCreate(updateServiceWS, settings, bundleName, autoSetup);
            bundleUpdateService.SetLaunchingHandler(launchingHandler);
        }
    }
}
