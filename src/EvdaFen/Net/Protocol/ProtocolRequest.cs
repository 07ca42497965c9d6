using EvdaFen.Net.Protocol;
using System.Collections;


namespace EvdaFen.Net.Protocol
{
	/// <summary>
	/// A request that names a server module. Its reply node is dispatched to JsonResponseHandler by
	/// RequestId.
	/// </summary>
	internal class ProtocolRequest : HeaderRequest
	{
		#region Construct & Destruct

		public ProtocolRequest(string protocolName)
			: this(protocolName, null, null, 0)
		{

		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ProtocolRequest"/> class.
		/// </summary>
		/// <param name="protocolName">Protocol Name</param>
		/// <param name="param">Parameters</param>
		public ProtocolRequest(string protocolName, RequestParams param)
			: this(protocolName, param, null, 0)
		{

		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ProtocolRequest"/> class.
		/// </summary>
		/// <param name="protocolName">Protocol Name</param>
		/// <param name="param">Parameters</param>
		/// <param name="bind">The bind.</param>
		public ProtocolRequest(string protocolName,RequestParams param, object bind, int priority=0)
			: base(JsonRequestType.Protocol, bind)
		{
            // The module name and params are stored as request data. Null params become an empty
            // Hashtable, so "params" is always present.
            Priority = priority;
			// set module
			this.SetData("module", protocolName);

			// set parameters
			this.SetData("params", param != null ? param.ToHashtable() : new Hashtable());
		}

		#endregion



		#region httprequest.jsonResponseHandler
		private JsonResponse.CallbackHandler jsonResponseHandler = null;
		/// <summary>
		/// Gets or sets the json response handler.
		/// </summary>
		/// <value>The json response handler.</value>
		public JsonResponse.CallbackHandler JsonResponseHandler
		{
			get
			{
				// Reading with no handler set installs the default, which dispatches the reply's
				// children. Assigning null restores that default on the next read.
				if (this.jsonResponseHandler == null)
				{
					this.jsonResponseHandler = (jsonResponse) =>
					{
						return this.responseHandler(jsonResponse);
					};
				}
				return jsonResponseHandler;
			}
			set { this.jsonResponseHandler = value; }
		}
		#endregion
		/// <summary>
		/// jsonResponseHandler
		/// </summary>
		/// <param name="jsonResponse">Json response.</param>
		private bool responseHandler(JsonResponse jsonResponse)
		{
			// Returns false only for a null reply.
			if (jsonResponse != null)
			{
				jsonResponse.ExecuteChildren();
				return true;
			}
			return false;
		}
	}
}
