// LitJson
using LitJson;

namespace EvdaFen.WebService {
    /// <summary>
    /// The AppCode-only counterpart of GeneralBundleUpdateServiceWebService: every method here goes
    /// to BundleUpdateService3WebService, with a new instance per call.
    /// </summary>
    public class GeneralBundleUpdateServiceWebService3 : IUpdateServiceWebService {

        public string UpdateServiceAppCode {
            get; private set;
        }

        /// <summary>
        /// The app code is fixed for the life of the object and is sent with every request.
        /// </summary>
        public GeneralBundleUpdateServiceWebService3(string updateServiceAppCode) {
            UpdateServiceAppCode = updateServiceAppCode;
        }

        public EvdaFen.Net.Datamodel.DataModelRequest ActionLatestVersion(object app_version = null, object platform = null, object texture_quality = null, object image_quality = null, object tag = null, object version_hash = null, bool quick_check = false, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler = null) {

            BundleUpdateService3WebService bundleUpdateServiceWebService = new BundleUpdateService3WebService();
            // The app code goes in the slot after version_hash, the same position the domain-model
            // name takes in the general class.
            return bundleUpdateServiceWebService.ActionLatestVersion(app_version, platform, texture_quality, image_quality, tag, version_hash, UpdateServiceAppCode, quick_check, jsonResponseHandler);
        }

        public EvdaFen.Net.Datamodel.DataModelRequest ActionLatestVersion(EvdaFen.Net.Datamodel.DataModel.Conditions conditions, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler) {

            BundleUpdateService3WebService bundleUpdateServiceWebService = new BundleUpdateService3WebService();

            // A null conditions object is replaced so that the app code can still be attached.
            if (conditions == null) {
                conditions = new EvdaFen.Net.Datamodel.DataModel.Conditions();
            }

            // Writes into the caller's Conditions object and replaces any earlier "app_code"
            // value.
            conditions["app_code"] = UpdateServiceAppCode;

            return bundleUpdateServiceWebService.ActionLatestVersion(conditions, jsonResponseHandler);
        }

        public EvdaFen.Net.Datamodel.DataModelRequest ActionLatestVersion1(object app_version = null, object platform = null, object texture_quality = null, object image_quality = null, object tag = null, object version_hash = null, bool quick_check = false, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler = null) {

            BundleUpdateService3WebService bundleUpdateServiceWebService = new BundleUpdateService3WebService();
            // Forwards to the ActionLatestVersion1 variant with the same argument order as the
            // overload above.
            return bundleUpdateServiceWebService.ActionLatestVersion1(app_version, platform, texture_quality, image_quality, tag, version_hash, UpdateServiceAppCode, quick_check, jsonResponseHandler);
        }
    }
}
