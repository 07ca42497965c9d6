using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvdaFen.Net.Protocol
{
	/// <summary>
	/// One node of a server reply tree. The root is built from the whole reply, and each entry of
	/// its "children" array becomes a child node that shares the same request and has a Depth one
	/// greater than its parent.
	/// </summary>
	public class JsonResponse
	{
		/// <summary>
		/// Handler called with a reply node. The dispatch shown here never reads its return value.
		/// </summary>
		public delegate bool CallbackHandler(JsonResponse jsonResponse);

		/// <summary>
		/// Gets the exceptions.
		/// </summary>
		/// <value>The exceptions.</value>
		public List<Exception> Exceptions { get; private set; }

		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <value>The parent.</value>
		public JsonResponse Parent { get; private set; }
		/// <summary>
		/// Gets the children.
		/// </summary>
		/// <value>The children.</value>
		public List<JsonResponse> Children { get; private set; }
		/// <summary>
		/// Gets the depth.
		/// </summary>
		/// <value>The depth.</value>
		public int Depth { get; private set; }
		private JsonRequestType type;
		/// <summary>
		/// The json request.
		/// </summary>
		private JsonRequest jsonRequest;
		/// <summary>
		/// 协议好
		/// </summary>
		public int RequestId { get; private set; }

		/// <summary>
		/// The forcedInvalidated Json Object IDs.
		/// </summary>
		private int[] invalidate = null;
		/// <summary>
		/// Gets the bind.
		/// </summary>
		/// <value>The bind.</value>
		public object Bind { get; private set; }

		protected Dictionary<string, object> Data { get; private set; }

		public JsonResponse()
			: this(null)
		{

		}
		/// <summary>
		/// Initializes a new instance of the <see cref="JsonResponse"/> class.
		/// </summary>
		/// <param name="jsonRequest">The json request.</param>
		public JsonResponse(JsonRequest jsonRequest)
			: this(jsonRequest, null)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="JsonResponse"/> class.
		/// </summary>
		/// <param name="jsonRequest">The json request.</param>
		/// <param name="jsonData">The json data.</param>
		public JsonResponse(JsonRequest jsonRequest, Hashtable jsonData)
			: this(jsonRequest, jsonData, null)
		{

		}
		/// <summary>
		/// Initializes a new instance of the <see cref="JsonResponse"/> class.
		/// </summary>
		/// <param name="jsonRequest">The json request.</param>
		/// <param name="jsonData">The json data.</param>
		/// <param name="parentJsonResponse">The parent json response.</param>
		public JsonResponse(JsonRequest jsonRequest, Hashtable jsonData, JsonResponse parentJsonResponse)
		{
			this.jsonRequest = jsonRequest;
			this.Children = new List<JsonResponse>();
			this.Exceptions = new List<Exception>();
			this.Data = new Dictionary<string,object>();
			// A root starts at depth 0. Children are parsed recursively inside ByJson, so the
			// whole tree exists once the root constructor returns.
			if (parentJsonResponse == null)
			{
				ByJson(jsonData);
			}
			else
			{
				Parent = parentJsonResponse;
				// The parent's exceptions are copied when the child is built. Exceptions added
				// later reach the child only through AddException on an ancestor.
				if (parentJsonResponse.Exceptions != null)
				{
					foreach (Exception ex in parentJsonResponse.Exceptions)
					{
						Exceptions.Add(ex);
					}
				}

				ByJson(jsonData, parentJsonResponse.Depth + 1);
			}
		}



		/// <summary>
		/// Adds the exception.
		/// </summary>
		/// <param name="e">The e.</param>
		public void AddException(Exception e)
		{
			// Adds the exception to this node and every descendant, so a failure recorded on the
			// root is visible to each handler below it.
			this.Exceptions.Add(e);
			if (this.Children.Count > 0)
			{
				foreach (JsonResponse child in this.Children)
				{
					child.AddException(e);
				}
			}
		}
		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns></returns>
		public object GetData(string key)
		{
			// Returns null both for a missing key and for a key stored with null.
			object obj = null;
			if (this.Data.TryGetValue(key, out obj))
			{
				return obj;
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Sets the data.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public void SetData(string key, object value)
		{
			this.Data[key] = value;
		}
		
		/// <summary>
		/// Bies the json.
		/// </summary>
		/// <param name="jsonData">The json data.</param>
		/// <returns></returns>
		private bool ByJson(Hashtable jsonData)
		{
			return ByJson(jsonData, 0);
		}
		/// <summary>
		/// Bies the json.
		/// </summary>
		/// <param name="jsonData">The json data.</param>
		/// <param name="depth">The depth.</param>
		/// <returns></returns>
		private bool ByJson(Hashtable jsonData, int depth)
		{
			// A null reply leaves the node empty, with Depth 0 and no children.
			if (jsonData == null)
				return false;
			if (depth >= 0)
				this.Depth = depth;
			// Any type other than "protocol" or "request" is treated as a header. A missing type
			// keeps the field's default.
			if (jsonData["type"] != null)
			{
				string type = (string)jsonData["type"];
				if (type == "protocol")
				{
					this.type = JsonRequestType.Protocol;
				}
				else if (type == "request")
				{
					this.type = JsonRequestType.Request;
				}
				else
				{
					this.type = JsonRequestType.Header;
				}
			}

			if (jsonData.ContainsKey("requestId"))
			{
				// Accepts a boxed int, or any value whose text parses as one, e.g. "42" or a long
				// 42. Text that does not parse throws FormatException out of the constructor.
				this.RequestId = jsonData["requestId"] is Int32 ? (Int32)jsonData["requestId"] : Convert.ToInt32(jsonData["requestId"].ToString());
			}
			// append data
			if (jsonData["data"] != null)
			{
				// Keys from the reply's "data" object are merged into Data, and a repeated key
				// overwrites the earlier value. A "data" value that is not a Hashtable throws
				// InvalidCastException.
				Hashtable reqData = (Hashtable)jsonData["data"];
				if (reqData != null)
				{
					foreach (object key in reqData.Keys)
					{
						this.Data[key.ToString()] = reqData[key];
					}
				}
			}
			//invalidate
			if (jsonData["invalidate"] != null && jsonData["invalidate"] is System.Collections.ArrayList)
			{
				object[] variables = (jsonData["invalidate"] as System.Collections.ArrayList).ToArray();
				if (variables != null && variables.Length > 0)
				{
					
				}
			}
			// append child json response
			if (jsonData["children"] != null && jsonData["children"] is System.Collections.ArrayList)
			{
				// Children are built in array order and each inherits this node's request. A null
				// element yields an empty child; an element that is not a Hashtable throws.
				System.Collections.ArrayList childrenData = jsonData["children"] as System.Collections.ArrayList;
				for (int i = 0; i < childrenData.Count; i++)
				{
					JsonResponse jr = new JsonResponse(this.jsonRequest, (Hashtable)childrenData[i], this);
					this.Children.Add(jr);
				}
			}

			return true;
		}

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public void Execute()
		{
			// Request-type nodes do nothing here.
			switch (this.type)
			{
				case JsonRequestType.Header:
					ExecuteAsHeader();
					break;
				case JsonRequestType.Protocol:
					ExecuteAsProtocol();
					break;
			}
		}

		/// <summary>
		/// Gets the missed requests.
		/// </summary>
		/// <param name="requests">The requests.</param>
		/// <returns></returns>
		public IEnumerable<HeaderRequest> GetMissedRequests(IEnumerable<HeaderRequest> requests)
		{
			// Compares only direct children, by RequestId. Example: requests with ids 1, 2 and 3
			// against children with ids 1 and 3 return just request 2.
			List<HeaderRequest> missed = new List<HeaderRequest>();
			if (requests != null && requests.Count() > 0)
			{
				// search the HeaderRequest on the JsonResponse.
				foreach (HeaderRequest req in requests)
				{
					bool finded = false;
					foreach (JsonResponse child in this.Children)
					{
						if (child.RequestId == req.Id)
						{
							finded = true;
							break;
						}
					}
					if (!finded)
					{
						missed.Add(req);
					}
				}
			}
			// Returns null, not an empty sequence, when nothing is missing or no requests were
			// given.
			return missed.Count > 0 ? missed.ToArray() : null;
		}

		/// <summary>
		/// Executes the children.
		/// </summary>
		public void ExecuteChildren()
		{
			if (this.Children != null && this.Children.Count > 0)
			{
				// A handler that throws is logged and the next child still runs, so each call gets
				// its reply once.
				foreach (JsonResponse jsonResponse in this.Children)
				{
					try
					{
						jsonResponse.Execute();
					}
					catch (Exception e)
					{
						EvdaFenDebugTrace.TaggedError(this.GetType().Name, "ExecuteChildren[#{0}] : {1}", jsonResponse.RequestId, e.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Executes as header.
		/// </summary>
		public void ExecuteAsHeader()
		{
			// A header node has no handler of its own; it only dispatches its children.
			ExecuteChildren();
		}
		/// <summary>
		/// Executes as protocol.
		/// </summary>
		public void ExecuteAsProtocol()
		{
			// The request comes from the nearest node that has one, and the handler is looked up
			// by this node's RequestId. The cast throws if that id belongs to a request of another
			// type.
			JsonRequest req = GetJsonRequest();
			if (req != null)
			{
				ProtocolRequest protocolReqeust = (ProtocolRequest)req.getRequest(this.RequestId);
				if (protocolReqeust != null)
				{
					// Bind is copied before the handler runs so the handler can read it from the
					// reply.
					this.Bind = protocolReqeust.Bind;
					if (this.invalidate != null && this.invalidate.Length > 0)
					{
						OnInvalidateBefore();
					}
					if (protocolReqeust.JsonResponseHandler != null)
					{
						protocolReqeust.JsonResponseHandler(this);
					}
					if (this.invalidate != null && this.invalidate.Length > 0)
					{
						OnInvalidateAfter();
					}
				}
				else
				{
					EvdaFenDebugTrace.TaggedError(this.GetType().Name, "ExecuteAsProtocol[#{0}] : ProtocolRequest not found", this.RequestId);
				}
			}
			else
			{
				EvdaFenDebugTrace.TaggedError(this.GetType().Name, "ExecuteAsProtocol[#{0}] : JsonRequest not found", this.RequestId);
			}
		}

		/// <summary>
		/// Gets the json request.
		/// </summary>
		/// <value>The json request.</value>
		public JsonRequest JsonRequest
		{
			get { return this.jsonRequest; }
		}

		/// <summary>
		/// Roots the json response.
		/// </summary>
		/// <returns></returns>
		public JsonResponse RootJsonResponse()
		{
			JsonResponse parent = this;
			while (parent.Parent != null)
			{
				parent = parent.Parent;
			}
			return parent;
		}
		/// <summary>
		/// Roots the json request.
		/// </summary>
		/// <returns></returns>
		public JsonRequest RootJsonRequest()
		{
			JsonResponse parent = this;
			// Stops at the highest ancestor that still has a request, whereas GetJsonRequest
			// returns the nearest one.
			while (parent.Parent != null && parent.Parent.JsonRequest != null)
			{
				parent = parent.Parent;
			}
			return parent.JsonRequest;
		}
		/// <summary>
		/// Gets the json request.
		/// 
		/// Get the current class JsonRequest or current parent json request.
		/// </summary>
		/// <returns></returns>
		public JsonRequest GetJsonRequest()
		{
			if (this.JsonRequest != null)
			{
				return this.JsonRequest;
			}
			if (this.Parent != null)
			{
				JsonRequest jsonRequest = this.Parent.GetJsonRequest();
				if (jsonRequest != null)
				{
					return jsonRequest;
				}
			}

			return null;
		}

		public Hashtable GetJsonData()
		{
			try
			{
				// Reads a "data" entry inside this node's Data, i.e. a reply shaped {"data":
				// {"data": {...}}}. Returns null when that entry is absent or is not a Hashtable.
				Hashtable jsonData = this.GetData("data") as Hashtable;
				return jsonData;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Called when invalidate before.
		/// </summary>
		public void OnInvalidateBefore()
		{
		}
		/// <summary>
		/// Called when invalidate after.
		/// </summary>
		public void OnInvalidateAfter()
		{

		}

		/// <summary>
		/// Extracts the json data as string.
		/// </summary>
		/// <returns>The json data as string.</returns>
		/// <param name="jsonData">Json data.</param>
		/// <param name="fieldName">Field name.</param>
		public static string ExtractJsonDataAsString(Hashtable jsonData, string fieldName)
		{
			// Throws when jsonData is null, or when the key is present but holds null.
			if (jsonData.ContainsKey(fieldName))
			{
				return jsonData[fieldName].ToString();
			}
			return null;
		}
		/// <summary>
		/// Extracts the json data as string.
		/// </summary>
		/// <returns>The json data as string.</returns>
		/// <param name="jsonResponse">Json response.</param>
		/// <param name="fieldName">Field name.</param>
		public static string ExtractJsonDataAsString(JsonResponse jsonResponse, string fieldName)
		{
			Hashtable jsonData = jsonResponse.GetJsonData();
			if (jsonData == null)
			{
				return null;
			}
			return JsonResponse.ExtractJsonDataAsString(jsonData, fieldName);
		}
	}
}
