using System;

namespace EvdaFen.WebService {
    /// <summary>
    /// <para>
    /// Bundle update service is the underlying basis for the bundle 
    /// update system.  It processes bundle updates and preload operations,
    /// or any other operations that relate to bundle handling.
    /// </para>
    /// <para>
    /// This bundle update service implementation provides the game system with
    /// a way to submit requests for bundle updates and monitor the progress of 
    /// synchronizing those updates to the device.  When an update is in progress,
    /// it can periodically process a callback and report to the developer/dashboard 
    /// the progress of the update.
    /// </para>
    /// <para>
    /// Because overall games can be composed of multiple independent bundle updates,
    /// the bundle service is based around the save_directory so that it can contain
    /// multiple bundle update configurations for the same game (for various languages/areas)
    /// while also handling independent updates in parallel.
    /// </para>
    /// </summary>
    public class BundleUpdateService<TBundleUpdateService> : BundleUpdateService
        where TBundleUpdateService : BundleUpdateService, new () {

        /// <summary>
        /// Method to be called to get the shared instance of this class.
        /// </summary>
        /// <returns></returns>
        public static new TBundleUpdateService GetOrCreate <TUpdateServiceWebService> (CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true)
            where TUpdateServiceWebService : IUpdateServiceWebService, new ()
        {

            return BundleUpdateService.GetOrCreate<TBundleUpdateService> (new TUpdateServiceWebService (), settings, bundleName, autoSetup);
        }

        public static new TBundleUpdateService GetOrCreate (string UpdateServiceDmName, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true)
        {
            // Sends requests to the given DM name using the HTTP method from settings.
            IUpdateServiceWebService us_ws = new GeneralBundleUpdateServiceWebService (UpdateServiceDmName, settings.RequestMethod);

            return BundleUpdateService.GetOrCreate<TBundleUpdateService> (us_ws, settings, bundleName, autoSetup);
        }

        /// <summary>
        /// Each overload forwards to the base generic GetOrCreate, so all three share one instance
        /// and the same setup behaviour.
        /// </summary>
        public static new TBundleUpdateService GetOrCreate (IUpdateServiceWebService updateServiceWS, CheckForUpdateSettings settings, string bundleName = null, bool autoSetup = true)
        {
            return BundleUpdateService.GetOrCreate<TBundleUpdateService> (updateServiceWS, settings, bundleName, autoSetup);
        }

        /// <summary>
        /// Resets the most recent instance of the class.
        /// </summary>
        public new static void Reset()
        {
            // Acts on the instance typed TBundleUpdateService, so other service subclasses are
            // left alone.
            BundleUpdateService.Reset <TBundleUpdateService>();
        }

        /// <summary>
        /// Clears the history for the most recent instance of the class.
        /// </summary>
        public new static void ClearHistory()
        {
            BundleUpdateService.ClearHistory <TBundleUpdateService>();
        }
    }

    public class BundleUpdateServiceException : Exception
    {
        public BundleUpdateServiceException (string message) : base(message)
        {
        }
    }
}
