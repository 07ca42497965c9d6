using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService
{
    public class BundleUpdateServiceWebService : EvdaFen.Net.Datamodel.DataModel
    {
        /// <summary>
        /// Differs from the version 3 client by sending update_service_dm in place of app_code.
        /// </summary>
        public BundleUpdateServiceWebService() : base("MobileApplication_BundleUpdateService", string.Empty, "actionLatestVersion:app_version,platform,texture_quality,image_quality,tag,version_hash,update_service_dm,quick_check") {}

        /// <summary>
        /// Files to be checked for update
        /// </summary>
        /// <param name="app_version">string: DataAPI_VersionNumber</param>
        /// <param name="platform">BuildPlatform.Platform: platform identifier</param>
        /// <param name="texture_quality">BundleUpdateService.TextureQuality</param>
        /// <param name="image_quality">BundleUpdateService.ImageQuality</param>
        /// <param name="tag">string: ['tutorial', 'all', ...]</param>
        /// <param name="version_hash">string: unique version identifier</param>
        /// <param name="update_service_dm">string: the update service dmName</param>
        /// <param name="quick_check">bool: flag to indicate if it should run the extended cross-check algorithm.</param>
        /// <param name="jsonResponseHandler">JsonResponseHandler: callback</param>
        public DataModelRequest ActionLatestVersion(object app_version = null, object platform = null, object texture_quality = null, object image_quality = null, object tag = null, object version_hash = null, object update_service_dm = null, bool quick_check = false, JsonResponseHandler jsonResponseHandler = null)
        {
            // All eight conditions are added even when null.
            var conditionals = new Conditions();
            conditionals.Add("app_version", app_version);
            conditionals.Add("platform", platform);
            conditionals.Add("texture_quality", texture_quality);
            conditionals.Add("image_quality", image_quality);
            conditionals.Add("tag", tag);
            conditionals.Add("version_hash", version_hash);
            conditionals.Add("update_service_dm", update_service_dm);
            conditionals.Add("quick_check", quick_check);

            return ActionLatestVersion(conditionals, jsonResponseHandler);
        }

        /// <summary>
        /// Files to be checked for update
        /// </summary>
        /// <param name="conditions">Conditions</param>
        /// <param name="jsonResponseHandler">JsonResponseHandler</param>
        /// <returns>DataModelRequest</returns>
        public DataModelRequest ActionLatestVersion(Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            // The action name must match the one declared in the constructor string.
            return GetModelRequest("actionLatestVersion", jsonResponseHandler, conditions);
        }
    }
}
