using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService
{
    public class BundleUpdateService3WebService : EvdaFen.Net.Datamodel.DataModel
    {
        /// <summary>
        /// The third argument lists, per action, the parameter names each action accepts. Both
        /// actions take the same eight names, so new conditions must be added to both lists here.
        /// </summary>
        public BundleUpdateService3WebService() : base("MobileApplication_BundleUpdateService3", string.Empty, "actionLatestVersion:app_version,platform,texture_quality,image_quality,tag,version_hash,app_code,quick_check;actionLatestVersion1:app_version,platform,texture_quality,image_quality,tag,version_hash,app_code,quick_check") {}

        /// <summary>
        /// Files to be checked for update
        /// 
        /// App Version: DataAPI_VersionNumber
        /// TextureQuality: [sd = small device | hd = standard | ultraHd = retina supported device] será utilizado :small, :large, :xlarge. Valor default :large
        /// imageQuality: [0, 1 ,2, 4] 
        /// Tag: ['tutorial', 'all', etc.]
        /// Version HASH: unique version identifier used incase there are multiple files with different content with the same can be removed after .
        /// App_code: work package identifier
        /// quick_check: flag to indicate if it should run the extended cross-check algorithm.
        /// </summary>
        /// <param name="app_version">string: DataAPI_VersionNumber</param>
        /// <param name="platform">BuildPlatform.Platform: platform identifier</param>
        /// <param name="texture_quality">BundleUpdateService.TextureQuality: [sd = small device | hd = standard | ultraHd = retina supported device] será utilizado :small, :large, :xlarge. Valor default :large</param>
        /// <param name="image_quality">BundleUpdateService.ImageQuality: [0, 1 ,2, 4]</param>
        /// <param name="tag">string: ['tutorial', 'all', ...]</param>
        /// <param name="version_hash">string: unique version identifier used incase there are multiple files with different content with the same can be removed after</param>
        /// <param name="app_code">string: work package identifier</param>
        /// <param name="quick_check">bool: flag to indicate if it should run the extended cross-check algorithm.</param>
        /// <param name="jsonResponseHandler">JsonResponseHandler: callback</param>
        public DataModelRequest ActionLatestVersion(object app_version = null, object platform = null, object texture_quality = null, object image_quality = null, object tag = null, object version_hash = null, object app_code = null, bool quick_check = false, JsonResponseHandler jsonResponseHandler = null)
        {
            // Every condition is always added, including null ones. How nulls are sent depends on
            // Conditions.
            var conditionals = new Conditions();
            conditionals.Add("app_version", app_version);
            conditionals.Add("platform", platform);
            conditionals.Add("texture_quality", texture_quality);
            conditionals.Add("image_quality", image_quality);
            conditionals.Add("tag", tag);
            conditionals.Add("version_hash", version_hash);
            conditionals.Add("app_code", app_code);
            // quick_check is a bool that defaults to false, so it is always sent.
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
            // The action name must match an entry in the constructor's action list.
            return GetModelRequest("actionLatestVersion", jsonResponseHandler, conditions);
        }

        /// <summary>
        /// Files to be checked for update
        /// 
        /// App Version: DataAPI_VersionNumber
        /// TextureQuality: [sd = small device | hd = standard | ultraHd = retina supported device] será utilizado :small, :large, :xlarge. Valor default :large
        /// imageQuality: [0, 1 ,2, 4] 
        /// Tag: ['tutorial', 'all', etc.]
        /// Version HASH: unique version identifier used incase there are multiple files with different content with the same can be removed after .
        /// App_code: work package identifier
        /// quick_check: flag to indicate if it should run the extended cross-check algorithm.
        /// </summary>
        /// <param name="app_version">string: DataAPI_VersionNumber</param>
        /// <param name="platform">BuildPlatform.Platform: platform identifier</param>
        /// <param name="texture_quality">BundleUpdateService.TextureQuality: [sd = small device | hd = standard | ultraHd = retina supported device] será utilizado :small, :large, :xlarge. Valor default :large</param>
        /// <param name="image_quality">BundleUpdateService.ImageQuality: [0, 1 ,2, 4]</param>
        /// <param name="tag">string: ['tutorial', 'all', ...]</param>
        /// <param name="version_hash">string: unique version identifier used incase there are multiple files with different content with the same can be removed after</param>
        /// <param name="app_code">string: work package identifier</param>
        /// <param name="quick_check">bool: flag to indicate if it should run the extended cross-check algorithm.</param>
        /// <param name="jsonResponseHandler">JsonResponseHandler: callback</param>
        public DataModelRequest ActionLatestVersion1(object app_version = null, object platform = null, object texture_quality = null, object image_quality = null, object tag = null, object version_hash = null, object app_code = null, bool quick_check = false, JsonResponseHandler jsonResponseHandler = null)
        {
            // Same parameters as ActionLatestVersion. Only the server action name differs.
            var conditionals = new Conditions();
            conditionals.Add("app_version", app_version);
            conditionals.Add("platform", platform);
            conditionals.Add("texture_quality", texture_quality);
            conditionals.Add("image_quality", image_quality);
            conditionals.Add("tag", tag);
            conditionals.Add("version_hash", version_hash);
            conditionals.Add("app_code", app_code);
            conditionals.Add("quick_check", quick_check);

            return ActionLatestVersion1(conditionals, jsonResponseHandler);
        }

        /// <summary>
        /// Files to be checked for update
        /// </summary>
        /// <param name="conditions">Conditions</param>
        /// <param name="jsonResponseHandler">JsonResponseHandler</param>
        /// <returns>DataModelRequest</returns>
        public DataModelRequest ActionLatestVersion1(Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            // Routes to the separate actionLatestVersion1 endpoint declared in the constructor.
            return GetModelRequest("actionLatestVersion1", jsonResponseHandler, conditions);
        }
    }
}
