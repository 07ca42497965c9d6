/*
 * Collects HeaderRequests into one batch, serializes them as a JSON array posted in a single form
 * field, and hands the batch to HttpRequestControl. When the reply arrives, ResponseHandler parses
 * it into a JsonResponse that runs the callbacks. Headers that get no reply, or the whole batch on
 * a parse error or transport failure, receive placeholder responses carrying the exception through
 * ErrorHandler. JsonRequestObject is the Hashtable form of one header inside the JSON.
 */
using System.Collections.Generic;
using EvdaFen.Net.Service;
using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Linq;

namespace EvdaFen.Net.Protocol
{
	public class JsonRequest
	{
		private HttpRequestControl httpRequestController;
		
		private HttpRequest hr;
		private HttpRequestMethod method;
		private JsonRequestType type;
		
		private string url;
		private WWWForm_Replacement form;
		
		private int id;
		private bool isComplete = false;
		
		private bool enabled;
		private bool useCache;
		
		private List <HeaderRequest> requests;
		
		private JsonRequestStatus status;

        public Type DMRType;
        public int Priority = 0;
		
		public JsonRequest () {
		}
		
		/// <summary>
		/// Falls back to the shared "default" HttpRequestControl on first read.
		/// </summary>
		public HttpRequestControl HttpRequestController {
			get {
				if (httpRequestController == null) {
					httpRequestController = EvdaFen.Net.HttpRequestControl.Instance;
				}
				return httpRequestController;
			}
			set {
				httpRequestController = value;
			}
		}
		
		public HttpRequest HttpRequest {
			get {
				return hr;
			}
			
			set {
				hr = value;
			}
		}
		
		public HttpRequestMethod HttpRequestMethod {
			get {
				return method;
			}
			
			set {
				method = value;
			}
		}
		
		public JsonRequestType RequestType {
			get {
				return type;
			}
			
			set {
				type = value;
			}
		}
		
		public JsonRequestStatus Status {
			get {
				return status;
			}
			set {
				status = value;
			}
		}
		
		/// <summary>
		/// For GET the form is appended as a query string, so url "x" with form data "a=1" gives
		/// "x?a=1". Any other method returns the url as set.
		/// </summary>
		public string Url {
			get {
				if(HttpRequestMethod==HttpRequestMethod.Get)
				{
					return string.Format("{0}?{1}", url, FormToQueryString());
				}
				return url;
			}
			set {
				url = value;
			}
		}
		
		public WWWForm_Replacement WWWForm {
			get {
				if (form == null) { form = new WWWForm_Replacement(); }
				return form;
			}
			set {
				form = value;
			}
		}
		
		public int Id {
			get {
				return id;
			}
			set {
				id = value;
			}
		}

		public bool IsComplete {
			get {
				return isComplete;
			}
			set {
				isComplete = value;
			}
		}
		
		public bool Enabled {
			get {
				return enabled;
			}
			set {
				enabled = value;
			}
		}

		public bool UseCache {
			get {
				return useCache;
			}
			set {
				useCache = value;
			}
		}
		
		/// <summary>
		/// The batch takes the highest priority of its headers: adding priorities 2 and then 1
		/// leaves Priority at 2.
		/// </summary>
		public void AddRequest (HeaderRequest hr) {
			Priority = Math.Max (Priority, hr.Priority);
			Requests.Add (hr);
		}
		
		public List < HeaderRequest > Requests {
			get {
				if (requests == null) {
					requests = new List < HeaderRequest >();
				}
				return requests;
			}
			set {
				requests = value;
			}
		}
		
		/// <summary>
		/// Reads the field rather than Requests, so counting never creates the list.
		/// </summary>
		public int RequestsCount {
			get {
				if (requests != null) {
					return requests.Count;
				}
				else {
					return 0;
				}
			}
		}
		
		public void setRequests (List < HeaderRequest > hrs) {
			Requests = hrs;
		}
		
		/// <summary>
		/// Returns the first header with that id, or null if none matches.
		/// </summary>
		public HeaderRequest getRequest (int requestId) {
			return Requests.Find(
				delegate(HeaderRequest hr) {
					return hr.Id == requestId;
				}
			);
		}
		
		public void Send () {
			SendCore();
		}
		
		/// <summary>
		/// Each header becomes an {id, type, data} table, and the list is encoded as one JSON
		/// array.
		/// </summary>
		public string BuildJsonData () {
			List < Hashtable > jsons = new List < Hashtable >();
			
			Requests.ForEach(delegate(HeaderRequest hr) {
				jsons.Add(hr.ToJsonRequestObject());
			});

			Stopwatch Timer = new Stopwatch();
			Timer.Start();

			string encodedJsonData = MiniJSON.jsonEncode(jsons.ToArray());

			Timer.Stop();

			return encodedJsonData;
		}
		
		private void SendCore () {
			// An empty batch sends nothing and leaves Status unchanged.
			if (Requests.Count > 0) {
				
				Status = JsonRequestStatus.Initializing;
				
				// Every batch is sent as a POST to the protocol URL, whatever method or URL was
				// set before.
				type = JsonRequestType.Request;
				method = HttpRequestMethod.Post;
				url = HttpRequest.GetProtocolRequestUrl();
				
				form = new WWWForm_Replacement();
				// The whole JSON array travels as the value of a single field named "{}".
				form.AddField("{}", BuildJsonData());
				
				useCache = false;
				
				HttpRequestController.AddRequest(this);
				HttpRequestController.Call();
			}
		}

		/// <summary>
		/// Status becomes Success before parsing. A throw from a callback sets it to Failure, and
		/// parse or construction errors reach the outer catch, which reports the error to every
		/// header.
		/// </summary>
		public void ResponseHandler (string responseText) {
            try {
				Status = JsonRequestStatus.Success;
				
                Hashtable jsonData = MiniJsonExtensions.hashtableFromJson(responseText);
				JsonResponse response = new JsonResponse(this, jsonData);
				// Execute invoke all ResponseHandlers.
				try {
    				response.Execute();
				} catch (Exception ex) {
					Status = JsonRequestStatus.Failure;
					EvdaFenDebugTrace.TaggedError(GetType().Name, "ResponseHandler(): {0}", ex.ToString());
				}

				// Check if all Requests got a response
				IEnumerable<HeaderRequest> missedRequests = response.GetMissedRequests(Requests);
				// For example, if a batch has ids 3, 4 and 5 and GetMissedRequests returns 4 and
				// 5, this logs "expected 3 JsonResponses but 2 JsonRequests are missing. Missing
				// requests: 4, 5" and sends placeholders for those two only.
				if (missedRequests != null && missedRequests.Count() > 0) {
					Exception e = new Exception(string.Format("expected {0} JsonResponses but {1} JsonRequests are missing. Missing requests: {2}", Requests.Count, missedRequests.Count(), string.Join (", ", missedRequests.Select (r => r.Id.ToString ()).ToArray ())));
					EvdaFenDebugTrace.TaggedError(GetType().Name, "ResponseHandler(): {0}", e.ToString());
					ErrorHandler(e, BuildFakeResponseJsonData (missedRequests));
				}
			} catch (Exception e) {
				EvdaFenDebugTrace.TaggedError(GetType().Name, "ResponseHandler(): {0}", e.ToString());
    			ErrorHandler(e);
            }
		}

		/// <summary>
		/// Builds a reply shaped like a server header, with one protocol child per given request
		/// that holds only its requestId. This gives each request an entry for ErrorHandler to
		/// attach the exception to.
		/// </summary>
		private Hashtable BuildFakeResponseJsonData (IEnumerable<HeaderRequest> requests) {
			ArrayList children = new ArrayList ();

			foreach (var request in requests) {
				// Fake JsonRequest data
				Hashtable data = new Hashtable ();
				data.Add ("requestId", request.Id);
				
				// Fake child
				Hashtable child = new Hashtable ();
				child.Add ("type", "protocol");
				child.Add ("requestId", request.Id);
				child.Add ("data", data);
				child.Add ("children", new ArrayList ());
				
				// Add fake child to list of childs
				children.Add (child);
			}
			
			// Fake JSON response data container
			Hashtable jsonData = new Hashtable ();
			jsonData.Add ("type", "header");
			jsonData.Add ("build", 0);
			jsonData.Add ("children", children);

			return jsonData;
		}

		private Hashtable BuildFakeResponseJsonData () {
			return BuildFakeResponseJsonData(Requests);
		}
		
		/// <summary>
		/// Sets Failure, uses placeholders for the whole batch when no reply data is given, and
		/// runs the callbacks with the exception attached. Errors raised while doing so are only
		/// logged.
		/// </summary>
		public void ErrorHandler (Exception ex, Hashtable jsonData = null) {
			Status = JsonRequestStatus.Failure;

			try
			{
				if (jsonData == null) {
					jsonData = BuildFakeResponseJsonData();
				}

				JsonResponse response = new JsonResponse(this, jsonData);
				response.AddException (ex);
				response.Execute();
			} catch (Exception e) {
				Status = JsonRequestStatus.Failure;
				EvdaFenDebugTrace.TaggedError(GetType().Name, "ErrorHandler(): {0}", e.ToString());
			}
		}

		public void ProgressHandler (float p) {
			// -1 means there is no progress figure yet, so the status stays Connecting.
			if (p==-1) {
				Status = JsonRequestStatus.Connecting;
			} else {
				Status = JsonRequestStatus.Downloading;
			}
		}
		
		public string FormToQueryString (){
			return Encoding.UTF8.GetString(form.data);
		}

		/// <summary>
		/// Unknown values map to null, which is then stored as the "type" of the JSON object.
		/// </summary>
		public static string RequestTypeToString(JsonRequestType type) {
			switch (type) {
			case JsonRequestType.Request:
				return "request";
			case JsonRequestType.Header:
				return "header";
			case JsonRequestType.Protocol:
				return "protocol";
			default:
				return null;
			}
		}
	}
	
	class JsonRequestDataObject : Dictionary < string, object >
	{
		
	}

    /// <summary>
    /// A Hashtable keyed "id", "type" and "data", so MiniJSON encodes it as an object. The
    /// constructor writes all three keys, so every encoded header has them, with data null when
    /// unset.
    /// </summary>
    public class JsonRequestObject : Hashtable
    {
        public JsonRequestObject() {
            this.id = 0;
            this.type = string.Empty;
            this.data = null;
        }

        public int id {
            // A missing key gives 0; a stored value that is not an int makes the cast throw.
            get { return this.ContainsKey("id") ? (int)this["id"] : 0; }
            set { this["id"] = value; }
        }

        public string type {
            get { return this.ContainsKey("type") && this["type"] != null ? (string)this["type"] : null; }
            set { this["type"] = value; }
        }

        public Hashtable data {
            get { return this.ContainsKey("data") ? (Hashtable)this["data"] : null; }
            set { this["data"] = value; }
        }
    }
}
