/*
 * Forwards latest-version requests to one of two web service classes, chosen by the RequestMethod
 * fixed at construction. DomainModel goes to BundleUpdateServiceWebService, and AppCode goes to
 * BundleUpdateService3WebService. Each call creates a new instance of the chosen class. The stored
 * name travels as the argument after version_hash, or in the conditions under "update_service_dm"
 * or "app_code" depending on the method.
 */
using UnityEngine;

using System;
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService {
    public class GeneralBundleUpdateServiceWebService : IUpdateServiceWebService {

        public string UpdateServiceDmName {
            get; private set;
        }

        public RequestMethods RequestMethod {
            get; private set;
        }

        /// <summary>
        /// Callers that pass only a name get the DomainModel route.
        /// </summary>
        public GeneralBundleUpdateServiceWebService(string updateServiceDmName, RequestMethods requestMethod = RequestMethods.DomainModel) {
            UpdateServiceDmName = updateServiceDmName;
            RequestMethod = requestMethod;
        }

        public DataModelRequest ActionLatestVersion(object app_version = null, object platform = null, object texture_quality = null, object image_quality = null, object tag = null, object version_hash = null, bool quick_check = false, DataModel.JsonResponseHandler jsonResponseHandler = null) {

            // Both branches return directly. The throw below is reached only for a RequestMethods
            // value outside the two named members, for example one cast from an int.
            switch (RequestMethod) {

                case RequestMethods.DomainModel:

                    BundleUpdateServiceWebService bundleUpdateServiceWebService = new BundleUpdateServiceWebService();
                    return bundleUpdateServiceWebService.ActionLatestVersion(app_version, platform, texture_quality, image_quality, tag, version_hash, UpdateServiceDmName, quick_check, jsonResponseHandler);

                case RequestMethods.AppCode:

                    BundleUpdateService3WebService bundleUpdateServiceWebService3 = new BundleUpdateService3WebService();
                    return bundleUpdateServiceWebService3.ActionLatestVersion(app_version, platform, texture_quality, image_quality, tag, version_hash, UpdateServiceDmName, quick_check, jsonResponseHandler);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// This overload puts the name into the conditions instead of passing it as an argument.
        /// </summary>
        public DataModelRequest ActionLatestVersion(DataModel.Conditions conditions, DataModel.JsonResponseHandler jsonResponseHandler) {

            switch (RequestMethod) {

                case RequestMethods.DomainModel:

                    BundleUpdateServiceWebService bundleUpdateServiceWebService = new BundleUpdateServiceWebService();

                    // A null conditions object is replaced so that the name can still be sent.
                    if (conditions == null) {
                        conditions = new DataModel.Conditions();
                    }

                    // The indexer writes into the caller's own Conditions object and replaces any
                    // value already under this key.
                    conditions["update_service_dm"] = UpdateServiceDmName;

                    return bundleUpdateServiceWebService.ActionLatestVersion(conditions, jsonResponseHandler);

                case RequestMethods.AppCode:

                    BundleUpdateService3WebService bundleUpdateServiceWebService3 = new BundleUpdateService3WebService();

                    if (conditions == null) {
                        conditions = new DataModel.Conditions();
                    }

                    // The AppCode route uses the "app_code" key, so the same name reaches the
                    // server under a different field than in the DomainModel route.
                    conditions["app_code"] = UpdateServiceDmName;

                    return bundleUpdateServiceWebService3.ActionLatestVersion(conditions, jsonResponseHandler);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// The method logs a line on each call. Only the AppCode branch forwards to an
        /// ActionLatestVersion1 method, while the DomainModel branch makes the same call as
        /// ActionLatestVersion.
        /// </summary>
        public DataModelRequest ActionLatestVersion1(object app_version = null, object platform = null, object texture_quality = null, object image_quality = null, object tag = null, object version_hash = null, bool quick_check = false, DataModel.JsonResponseHandler jsonResponseHandler = null) {

            Debug.Log("ActionLatestVersion");

            switch (RequestMethod) {

                case RequestMethods.DomainModel:

                    BundleUpdateServiceWebService bundleUpdateServiceWebService = new BundleUpdateServiceWebService();
                    return bundleUpdateServiceWebService.ActionLatestVersion(app_version, platform, texture_quality, image_quality, tag, version_hash, UpdateServiceDmName, quick_check, jsonResponseHandler);

                case RequestMethods.AppCode:

                    BundleUpdateService3WebService bundleUpdateServiceWebService3 = new BundleUpdateService3WebService();
                    return bundleUpdateServiceWebService3.ActionLatestVersion1(app_version, platform, texture_quality, image_quality, tag, version_hash, UpdateServiceDmName, quick_check, jsonResponseHandler);
            }

            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Chooses the backend class and the condition key used by the methods above.
        /// </summary>
        public enum RequestMethods {
            DomainModel,
            AppCode
        }
    }
}
