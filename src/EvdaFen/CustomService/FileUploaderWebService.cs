/*
 * Wraps one remote data-model action, actionUploadFile, that takes base64 file data and a file
 * name. The constructor registers the model name and the action with its parameter names. Each
 * call packs its arguments into Conditions and hands them to the base GetModelRequest. The request
 * is returned without being sent, so the caller must Commit it, as CustomerService does.
 */
using UnityEngine;
using EvdaFen.Net.Datamodel;
using EvdaFen.Net.Protocol;

namespace EvdaFen.CustomService
{
    public class FileUploaderWebService : DataModel
    {
        /// <summary>
        /// The third base argument gives the action name, then its parameter names, base64_data and
        /// filename; these match the keys the overload below adds.
        /// </summary>
        public FileUploaderWebService()
            : base("EvdaFen_CustomerService_FileUploader", string.Empty, "actionUploadFile:base64_data,filename")
        {
        }

        #region method: actionUploadFile

        /// <summary>
        /// Convenience overload: both arguments go to Conditions.Add as given, even when left at
        /// their null defaults.
        /// </summary>
        public DataModelRequest ActionUploadFile(object base64_data = null, object filename = null, JsonResponseHandler jsonResponseHandler = null)
        {
            Conditions tmpConditions = new Conditions();
            tmpConditions.Add("base64_data", base64_data);
            tmpConditions.Add("filename", filename);

            return ActionUploadFile(tmpConditions, jsonResponseHandler);
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="jsonResponseHandler">Json response handler.</param>
        /// <param name="conditions">Conditions.</param>
        public DataModelRequest ActionUploadFile(Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            // Uses the same action name the constructor declares and leaves sending to the caller.
            return GetModelRequest("actionUploadFile", jsonResponseHandler, conditions);
        }
        #endregion
    }
}
