/*
 * Declares a progress report, with state, progress fraction, error kind and message, and disk
 * space needs, and a web service interface that requests the latest version.
 */
using EvdaFen.WebService;

namespace EvdaFen.WebService
{
    public interface IStateAndProgress
    {
        ProgressState State { get; }
        float Progress { get; }
        BundleErrorType ErrorType { get; }
        string GetErrorMessage();
        long GetDiskSpaceRequired();
        bool IsSpaceAvailableEnough { get; }
    }

    public interface IUpdateServiceWebService
    {
        /// <summary>
        /// Takes most query values as untyped objects, plus a quick_check flag and a response
        /// handler, and returns a request object.
        /// </summary>
        EvdaFen.Net.Datamodel.DataModelRequest ActionLatestVersion(global::System.Object app_version, global::System.Object platform, global::System.Object texture_quality, global::System.Object image_quality, global::System.Object tag, global::System.Object version_hash, bool quick_check, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler);
        /// <summary>
        /// Overload that takes all query values as one Conditions value.
        /// </summary>
        EvdaFen.Net.Datamodel.DataModelRequest ActionLatestVersion(EvdaFen.Net.Datamodel.DataModel.Conditions conditions, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler);
        /// <summary>
        /// Same parameters as the first overload, under the name ActionLatestVersion1.
        /// </summary>
        EvdaFen.Net.Datamodel.DataModelRequest ActionLatestVersion1(global::System.Object app_version, global::System.Object platform, global::System.Object texture_quality, global::System.Object image_quality, global::System.Object tag, global::System.Object version_hash, bool quick_check, EvdaFen.Net.Datamodel.DataModel.JsonResponseHandler jsonResponseHandler);
    }
}
