/*
 * Builds a call to a named data-model action through chained setters, sends it over a shared HTTP
 * protocol, and delivers the reply to a handler on the main thread. Commit calls the static Send,
 * which takes one of three paths. It can answer from an in-memory cache keyed by an MD5 of the
 * request parameters. It can hand a persistent request to PersistentModelRequest when no
 * connection is available. Otherwise it appends the request to a static queue whose index is sent
 * as the requestId. RequestHandler reads that id back to find the request, turns server exceptions
 * into error callbacks, builds a DataMatrix for actions whose name starts with "find", and passes
 * other replies on as raw JSON.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using EvdaFen.Net.Protocol;
using EvdaFen.Threading;

using UnityEngine;


namespace EvdaFen.Net.Datamodel
{
	public class DataModelRequest
	{
		/// <summary>
		/// Starts with a no-op error handler and 15 one-second timeout checks, then lets Reset
		/// create one parameter slot per declared argument.
		/// </summary>
		public DataModelRequest(DataModel dataModel, string actionName)
		{
			ErrorHandler = delegate(Exception[] exceptions) { };
			TimeOutCount = 15;
			this.dataModel = dataModel;
			this.actionName = actionName;
			
			this.dataMatrixHandler = null;
			this.jsonResponseHandler = null;
			
			// Reset comes last because it looks up the argument names from dataModel and
			// actionName, which must already be set.
			Reset();
		}
		
		/// <summary>
		/// The constructors differ only in which handler they set; at most one of the two handlers
		/// is ever non-null.
		/// </summary>
		public DataModelRequest(DataModel dataModel, string actionName, DataModel.DataMatrixHandler dataMatrixHandler)
		{
			ErrorHandler = delegate(Exception[] exceptions) { };
			TimeOutCount = 15;
			this.dataModel = dataModel;
			this.actionName = actionName;
			
			this.dataMatrixHandler = dataMatrixHandler;
			this.jsonResponseHandler = null;
			
			Reset();
		}

		public DataModelRequest(DataModel dataModel, string actionName, DataModel.JsonResponseHandler jsonResponseHandler)
		{
			ErrorHandler = delegate(Exception[] exceptions) { };
			TimeOutCount = 15;
			this.dataModel = dataModel;
			this.actionName = actionName;
			
			this.dataMatrixHandler = null;
			this.jsonResponseHandler = jsonResponseHandler;
			
			Reset();
		}
		
		public string ActionName
		{
			get
			{
				return actionName;
			}
		}
		
		public bool ContainsAction(string actionName)
		{
			return dataModel.Actions.ContainsKey(actionName);
		}
		
		/// <summary>
		/// An unknown action name is ignored and the request stays as it was. A known name always
		/// resets parameters, paging, order and total, even when it equals the current name.
		/// </summary>
		public DataModelRequest Action(string actionName)
		{
			if (this.ContainsAction(actionName))
			{
				this.actionName = actionName;
				Reset();
			}
			return this;
		}
		
		public DataModelRequest Reset()
		{

			// An exception from the argument lookup is swallowed. parameters then stays empty,
			// while page, limit, order and total keep their old values.
			try
			{
				this.parameters = new DataModel.Conditions();
                DataModel.ArgumentList argList = dataModel.GetActionArguments(actionName);
				// Each declared argument gets a null slot, so GetArguments yields one entry per
				// argument even if Parameter is never called.
				foreach (string key in argList) this.parameters[key] = null;

				this.page = 1;
				this.limit = 0;
				this.order = null;
				
				// A total of 0 makes GetRequestParameters send needTotal as true and keeps Send
				// off the cache, which requires a total above 0.
				SetTotal(0);
			}
			catch(Exception)
			{
			}
			return this;
		}
		
		public DataModel GetDataModel()
		{
			return this.dataModel;
		}
		
		public DataModelRequest DataModel(DataModel dataModel)
		{
			this.dataModel = dataModel;
			return this;
		}
		
		public DataModelRequest Bind(object value)
		{
			this.bind = value;
			return this;
		}
		
		public DataModelRequest Parameter(string key, object value)
		{
			parameters [key] = value;
			return this;
		}
		
		/// <summary>
		/// Copies only values that differ under object != (reference comparison), so two separately
		/// boxed 5s count as different. If anything was copied, the total is cleared and the cache
		/// entry for the new parameter values is dropped.
		/// </summary>
		public DataModelRequest Parameters(DataModel.Conditions parameters)
		{
			bool isEqual = false;
			foreach (string key in parameters.Keys)
			{
				if (this.parameters[key] != parameters[key])
				{
					this.parameters[key] = parameters[key];
					isEqual = true;
				}
			}
			
			if (isEqual)
			{
				ResetTotal();
				Invalidate();
			}
				
			return this;
		}
		
		public DataModelRequest Select(DataModel.HeaderList headers)
		{
			select = headers;
			return this;
		}
		
		/// <summary>
		/// Merges into the existing options: keys missing from the argument are kept. Options are
		/// excluded from the query id, so changing them neither resets the total nor invalidates
		/// the cache.
		/// </summary>
		public DataModelRequest Options(DataModel.Conditions options)
		{
			// options starts empty on first use.
			if (this.options == null) this.options = new DataModel.Conditions();
			foreach (string key in options.Keys)
			{
				if (!this.options.ContainsKey(key) || this.options[key] != options[key])
				{
					this.options[key] = options[key];
				}
			}
			
			return this;
		}
		
		public DataModelRequest NoHandler()
		{
			jsonResponseHandler = null;
			dataMatrixHandler = null;
			return this;
		}

		/// <summary>
		/// Setting one kind of handler clears the other, so a reply goes to at most one of them.
		/// </summary>
		public DataModelRequest Handler(DataModel.DataMatrixHandler dataHandler)
		{
			jsonResponseHandler = null;
			dataMatrixHandler = dataHandler;
			return this;
		}

		public DataModelRequest Handler(DataModel.JsonResponseHandler jsonResponseHandler)
		{
			this.dataMatrixHandler = null;
			this.jsonResponseHandler = jsonResponseHandler;
			return this;
		}
		
		/// <summary>
		/// Pages count from 1; for example, 0 or -3 becomes 1.
		/// </summary>
		public DataModelRequest Page(int page)
		{
			this.page = Math.Max(page, 1);
			return this;
		}
		
		/// <summary>
		/// A negative limit becomes 0, which is also the value Reset sets.
		/// </summary>
		public DataModelRequest Limit(int limit)
		{
			this.limit = Math.Max(limit, 0);
			return this;
		}
		
		public DataModelRequest Priority(int priority)
		{
			this.priority = priority;
			return this;
		}
		
		public DataModelRequest Priority(RequestPriority priority)
		{
			return Priority((int)priority);
		}
		
		/// <summary>
		/// A changed order goes back to page 1, marks the total unknown and removes the cached
		/// result for the query with the new order.
		/// </summary>
		public DataModelRequest Order(string order)
		{
			if (this.order != order)
			{
				this.order = order;
				Page(1).ResetTotal().Invalidate();
			}
			
			return this;
		}

        public Action<string> PersistentTokenHandler { get; private set; }

        /// <summary>
        /// Marks the request for offline queuing in Send; the optional handler receives the token
        /// of the stored request.
        /// </summary>
        public DataModelRequest Persistent(Action<string> persistentTokenHandler = null)
		{
			IsPersistent = true;
            PersistentTokenHandler = persistentTokenHandler;
			return this;
		}
		
		public DataModelRequest Execute(ExecuteFunction func)
		{
			if (func != null) func(this);
			return this;
		}
		
		[Obsolete("Please use /Commit() instead, if priority is needed, please use .Priority(int).Commit()", true)]
		public void Commit(int prio)
		{
			Priority(prio).Commit();
		}
		
		/// <summary>
		/// Clears the reply and timeout flags, sends once, and, when SetTimeOut is set, queues the
		/// TimeOut coroutine on the main thread to watch for a reply.
		/// </summary>
		public void Commit()
		{
			SuccessfulComeBack = false;
			IsTimeOut = false;
			Send(this);
			if (SetTimeOut)
			{
				UIThreadDispatcher.Instance.EnqueueOnMainThread(TimeOut(delegate {
					Send (this);
				}));
			}
		}

        /// <summary>
        /// Same as Commit, but passes the JsonRequest on; Send sets its DMRType to this request's
        /// runtime type.
        /// </summary>
        public void Commit(JsonRequest jsonRequest)
        {
            SuccessfulComeBack = false;
            IsTimeOut = false;
            Send(this, jsonRequest);
            if (SetTimeOut)
			{
				UIThreadDispatcher.Instance.EnqueueOnMainThread(TimeOut(delegate {
					Send (this, jsonRequest);
				}));
            }
        }
		
		public DataModelRequest SetTotal(int total)
		{
			this.total = total;
			return this;
		}
		
		public int GetTotal()
		{
			return this.total;
		}
		
		/// <summary>
		/// -1 marks the total as unknown: needTotal is then sent as true, and Send's cache check
		/// (total &gt; 0) fails.
		/// </summary>
		public DataModelRequest ResetTotal()
		{
			total = -1;
			return this;
		}
		
		public int GetPage()
		{
			return this.page;
		}
		
		public int GetLimit()
		{
			return this.limit;
		}
		
		public object GetBind()
		{
			return this.bind;
		}
		
		public int GetPriority()
		{
			return this.priority;
		}
		
		/// <summary>
		/// The reply flag is set at once so the timeout loop stops, but the handler runs later on
		/// the main thread and uses whichever handler is set at that moment.
		/// </summary>
		public void HandleDataMatrix(DataMatrix dataMatrix)
		{
			SuccessfulComeBack = true;
			UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate {
				if (dataMatrixHandler != null) dataMatrixHandler(dataMatrix, this);
			});
		}
		
		public void HandleJsonResponse (JsonResponse jsonResponse)
		{
			SuccessfulComeBack = true;
			// A JSON reply that arrives after the timeout error has been raised is dropped when
			// timeouts are enabled.
			if (SetTimeOut && IsTimeOut)
				return;
			UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate {
				if (jsonResponseHandler != null) jsonResponseHandler(jsonResponse, this);
			});
		}
		
		public void HandleError(params Exception[] exceptions)
		{
			UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate {
				if (ErrorHandler != null) ErrorHandler(exceptions);
			});
		}
		
		public object GetParamValue(string key)
		{
			if (parameters.ContainsKey(key))
			{
				return parameters[key];
			}
			return null;
		}
		
		/// <summary>
		/// Values follow the order of the action's declared arguments, and a name without a slot
		/// yields null, so the server receives positional arguments.
		/// </summary>
		public List<object> GetArguments()
		{
			List<object> args = new List<object>();
			DataModel.ArgumentList argList = dataModel.GetActionArguments(actionName);
			foreach (string key in argList) { args.Add(parameters.ContainsKey(key) ? parameters[key] : null); }
			return args;
		}
		
		/// <summary>
		/// Builds the cache key from the request parameters without requestId, needTotal and
		/// options. The same query therefore maps to one key regardless of its queue slot, whether
		/// a total is wanted, or its options.
		/// </summary>
		public string GetQueryId()
		{
			DataModel.Conditions conditions = GetRequestParameters();
			conditions.Remove("requestId");
			conditions.Remove("needTotal");
			conditions.Remove("options");
			
			// parse args
			string argStr = null;
			if ( conditions.ContainsKey("args") && conditions["args"] != null )
			{
				List<string> arr = new List<string>();
				// Null arguments keep an empty slot, so args (1, null, 2) give the key
				// "1,,2".
				foreach ( object o in (object[])conditions["args"] ) 
					if (o != null) 
                        arr.Add(o.ToString());
					else
						arr.Add(string.Empty);
				argStr = string.Join(",", arr.ToArray());
			}
			// args becomes a comma-joined string, or null when absent so it drops out of the key
			// below.
			conditions["args"] = argStr;
			
			
			// parse select
			string selectStr = null;
			if (conditions.ContainsKey("select") && conditions["select"] != null)
			{
				List<string> arr = new List<string>();
				// Unlike args, null select entries are skipped rather than left as empty slots.
				foreach (string o in (DataModel.HeaderList)conditions["select"])
					if (o != null)
						arr.Add(o.ToString());
				selectStr = string.Join(",", arr.ToArray());
			}
			conditions["select"] = selectStr;
			
			List<string> parts = new List<string>();
			string all = string.Empty;
			// Only non-null values become URL-escaped key=value pairs joined with "&"; for
			// example, an unset order adds nothing. The joined string is then hashed.
			foreach (string key in conditions.Keys)
			{
				if (conditions[key] != null)
					// make the query
					parts.Add(string.Format("{0}={1}",
						WWW.EscapeURL(key.ToString()), WWW.EscapeURL(conditions[key].ToString())));
			}
			all = string.Join("&", parts.ToArray());			
			
			return Md5Hash(all);
		}
		
		/// <summary>
		/// md5 is thread-static, so each thread lazily creates its own instance instead of sharing
		/// one hash object across threads.
		/// </summary>
		private static MD5 Md5 {
			get {
				if (md5 == null) md5 = new MD5CryptoServiceProvider ();
				return md5;
			}
		}
		
		/// <summary>
		/// Uses ASCII bytes, so characters outside ASCII are replaced before hashing. The result is
		/// 32 uppercase hex digits, two per hash byte.
		/// </summary>
		public static string Md5Hash(string str)
		{
			if (Md5 == null) return string.Empty;
			StringBuilder builder = new StringBuilder();
			byte[] hash = Md5.ComputeHash(Encoding.ASCII.GetBytes(str));
			foreach (byte b in hash)
			{
				builder.Append(string.Format("{0:X2}", b));
			}
			return builder.ToString();
		}
		
		public DataModel.Conditions GetRequestParameters()
		{
			return GetRequestParameters(-1);
		}
		
		/// <summary>
		/// Actions starting with "find" also carry options, paging, order, select and needTotal;
		/// other actions send only the model, function name and args. A negative requestId is sent
		/// as null, which GetQueryId removes anyway.
		/// </summary>
		public DataModel.Conditions GetRequestParameters(int requestId)
		{
			DataModel.Conditions parameters = new DataModel.Conditions();
			if (actionName.StartsWith("find"))
			{
				parameters.Add("requestId", requestId < 0 ? null : requestId.ToString());
				parameters.Add("dataModel", dataModel.Name);
				parameters.Add("funcName", actionName);
				parameters.Add("args", GetArguments().ToArray());
				parameters.Add("options", options);
				parameters.Add("page", page);
				parameters.Add("limit", limit);
				parameters.Add("order", order);
				// Both 0 (after Reset) and -1 (after ResetTotal) ask the server for a total.
				parameters.Add("needTotal", total <= 0);
				parameters.Add("select", select);
			}
			else
			{
				parameters.Add("requestId", requestId < 0 ? null : requestId.ToString());
				parameters.Add("dataModel", dataModel.Name);
				parameters.Add("funcName", actionName);
				parameters.Add("args", GetArguments().ToArray());
			}
			return parameters;
		}
		
		public DataModelRequest Invalidate()
		{
			string queryId = GetQueryId();
			if (requestCache.ContainsKey(queryId))
			{
				requestCache.Remove(queryId);
                }
			return this;
		}
		
		/// <summary>
		/// The cache is static, so this clears cached results for every request, not just this one.
		/// </summary>
		public DataModelRequest Purge()
		{
			requestCache.Clear();
			return this;
		}

		/// <summary>
		/// Checks before each wait: with TimeOutCount 15, a reply arriving during any of up to 15
		/// waits of ContinueAfterSeconds(1.0f) ends the coroutine quietly. If none arrives, it
		/// logs, queues an error to ErrorHandler and sets IsTimeOut.
		/// </summary>
		public IEnumerator TimeOut(Action retryAction)
		{
			int count = 0;
			while (count < TimeOutCount)
			{
				count++;
				if (SuccessfulComeBack)
				{
					break;
				}
				yield return new ContinueAfterSeconds(1.0f);
			}
			if (SuccessfulComeBack)
			{
				yield break;
			}

			Debug.LogError(actionName + " Time out");
			HandleError(new Exception(actionName + " Time out"));
			IsTimeOut = true;
		}

		/// <summary>
		/// Calls the action RetryCount (3) times back to back, without waiting or checking for a
		/// reply in between.
		/// </summary>
		public void Retry(Action retryAction)
		{
			int retriedCount = 0;
			while (retriedCount < RetryCount)
			{
				retriedCount++;
				if (retryAction != null) retryAction();
			}
		}
		
		/// <summary>
		/// Also clears the queue, so requestIds start again from 0.
		/// </summary>
		public static void ResetCache()
		{
			requestQueue.Clear();
			requestCache.Clear ();
		}
		
		public static void Send(DataModelRequest modelRequest, JsonRequest jsonRequest = null)
		{
			if (modelRequest != null)
			{
                if (jsonRequest != null) jsonRequest.DMRType = modelRequest.GetType();

				string queryId = modelRequest.GetQueryId();
				// The cache is used only when UseCache is on, a total above 0 is known and an
				// entry exists. The cached matrix goes to HandleDataMatrix even if a JSON handler
				// is set.
				if (UseCache && modelRequest.GetTotal() > 0 && requestCache.ContainsKey(queryId))
				{
					modelRequest.HandleDataMatrix(requestCache[queryId]);
				}
				else if (modelRequest.IsPersistent && !HttpRequest.IsInternetConnectionAvailable)
				{
					// Offline persistent requests are copied without a requestId, so no queue slot
					// is taken.
					RequestParams ContainerData = new RequestParams();
					DataModel.Conditions dataModelConditions = modelRequest.GetRequestParameters();
					foreach (string key in dataModelConditions.Keys)
					{
						ContainerData[key] = dataModelConditions[key];
					}
					PersistentModelRequest PersistentModelRequest = new PersistentModelRequest(ContainerData, modelRequest.GetPriority());
                    // The offline request is always stored and queued; its token goes to the token
                    // handler when one is given.
                    PersistentModelRequest.Add(PersistentModelRequest);
                    if (modelRequest.PersistentTokenHandler != null)
                    {
                        modelRequest.PersistentTokenHandler(PersistentModelRequest.Token);
                    }
				}
				else
				{
					// The id is the queue length before adding, i.e. the request's index. With
					// three earlier requests, this one gets id 3 and sits at requestQueue[3]; the
					// queue only grows until ResetCache.
					int requestId = requestQueue.Count;
					InternalLogMessage(requestId, modelRequest, "START");
					DataModel.Conditions parameters = modelRequest.GetRequestParameters(requestId);
					requestQueue.Add(modelRequest);

					RequestParams data = new RequestParams();
					foreach (string key in parameters.Keys)
					{
						data[key] = parameters[key];
					}
					
					SendRequest(data, modelRequest.GetPriority(), jsonRequest);
				}
			}
		}
		
		private static void SendRequest(RequestParams data, int priority = 0, JsonRequest jsonRequest = null)
		{
			// RequestHandler's result is returned to the protocol; it is false only when the
			// returned id is outside the queue.
			HttpRequestControl.Protocol(ProtocolName, data, (JsonResponse jsonResponse) =>
			{
				return RequestHandler(jsonResponse);
			}, null, priority, jsonRequest);
		}

		private static void SendHitchHikersRequests()
		{
			if (EnableHitchHikersRequests && HitchHikerJsonRequest != null)
			{
				// A pending batch goes out when it holds exactly MaxHitchHikersRequests, or when
				// more than HitchHikersRequestsTimeout seconds (10 and 10 by default) have passed
				// since the last send. The batch is then dropped.
				if (HitchHikerJsonRequest.RequestsCount == MaxHitchHikersRequests || (DateTime.Now - LastHitchHikerJsonRequestSent).TotalSeconds > HitchHikersRequestsTimeout)
				{
					HitchHikerJsonRequest.Send();
					LastHitchHikerJsonRequestSent = DateTime.Now;
					HitchHikerJsonRequest = null;
				}
			}
		}

		private static bool RequestHandler(JsonResponse jsonResponse)
		{
			// The echoed requestId is the request's index in requestQueue, assigned in Send.
			int requestId = System.Convert.ToInt32(jsonResponse.GetData("requestId").ToString());
			if (requestId >= requestQueue.Count) return false;
			// A server exception table becomes one message: "message" first, then every other key
			// on its own line, with ArrayList values shown as empty.
			Hashtable ex = jsonResponse.GetData("exception") as Hashtable;
			DataModelRequest modelRequest = requestQueue[requestId];
			if (ex != null)
			{
				StringBuilder exStr = new StringBuilder();
				exStr.AppendFormat("Exception from server: {0}", ex["message"].ToString());
				foreach (object key in ex.Keys)
				{
					string keyStr = key != null ? key.ToString() : string.Empty;
					object val = ex[key];
					string valStr = string.Empty;
					if (val != null)
					{
						if (!(val is ArrayList)) valStr = val.ToString();
					}
					
					if (!keyStr.Equals("message")) exStr.AppendFormat("\n{0} : {1}", keyStr, valStr);
				}
                // Line breaks become the two characters backslash and n, so the log entry stays on
                // one tab-separated line.
                InternalLogMessage(requestId, modelRequest, "ERROR", Regex.Replace(exStr.ToString(), @"\r\n?|\n", @"\n"));
				modelRequest.HandleError(new Exception(modelRequest.actionName + "::" + exStr.ToString()));
				return true;
			}
			else
			{
				// Exceptions collected on the response itself go to the error handler unchanged
				// and are not logged.
				if (jsonResponse.Exceptions.Count > 0)
				{
					modelRequest.HandleError(jsonResponse.Exceptions.ToArray());
				}
				else
				{
					InternalLogMessage(requestId, modelRequest, "END");

					if (modelRequest.ActionName.StartsWith("find"))
					{
						DataModel.HeaderList header = new DataModel.HeaderList();
						Dictionary<string, object> extraData = new Dictionary<string, object>();
						
						// Header names give the column order: value j of each row is stored under
						// header[j].
						object[] headers = (jsonResponse.GetData("header") as ArrayList).ToArray();
						if (headers != null)
							for (int i=0; i<headers.Length; i++) header.Add(headers[i].ToString());
						
						Hashtable extraTable = jsonResponse.GetData("extraData") as Hashtable;
						if (extraTable != null && extraTable.Count > 0)
						{
							foreach (string key in extraTable.Keys)
								extraData.Add(key.ToString(), extraTable[key]);
						}
		
						DataMatrix dataMatrix = new DataMatrix(modelRequest.GetDataModel(), header, extraData);
						object[] dataList = (jsonResponse.GetData("data") as ArrayList).ToArray();
						Type rowType = modelRequest.GetDataModel().GetRowType();
						if (dataList != null && dataList.GetType().IsArray)
							for (int i=0; i<dataList.Length; i++)
							{
								object[] objs = (dataList[i] as ArrayList).ToArray();
								// Each row is created as the model's own row type, which must
								// derive from DataMatrix.Row and have a parameterless constructor.
								DataMatrix.Row row = (DataMatrix.Row)Activator.CreateInstance(rowType);
								for (int j=0; j<objs.Length; j++) row.Add(header[j], objs[j]);
								dataMatrix.Add(row);
							}
						
						// set total count
						if (jsonResponse.GetData("total") != null)
						{
							// The total is stored before caching, so a later Send of the same
							// query passes the total > 0 check and can be served from the cache.
							modelRequest.SetTotal(System.Convert.ToInt32(jsonResponse.GetData("total").ToString()));
						}
						
						if (UseCache)
						{
							// The key is recomputed here; since needTotal is excluded from it, the
							// key matches the one Send computes later.
							string queryId = modelRequest.GetQueryId();
							requestCache[queryId] = dataMatrix;
						}
						
						modelRequest.HandleDataMatrix(dataMatrix);
                    }
					else
						modelRequest.HandleJsonResponse(jsonResponse);
				}
				return true;
			}
		}

		private static void OnInternetConnectionStillAvailable()
		{
			SendHitchHikersRequests();
		}
		
		/// <summary>
		/// Repeated calls do nothing, so the connection handler is attached only once.
		/// </summary>
		public static void Init()
		{
			if (IsInited) return;
			IsInited = true;
			HttpRequest.OnInternetConnectionStillAvailable += OnInternetConnectionStillAvailable;
		}
		
		/// <summary>
		/// The log path is "ModelName/actionName", with host and port taken from the protocol URL.
		/// </summary>
		private static void InternalLogMessage(int requestId, DataModelRequest modelRequest, string logType = "UNKNOWN", string status = "", int receiveLength = 0)
		{
			Uri uri = new Uri(HttpRequest.GetProtocolRequestUrl());
			InternalLogMessage(uri.Host, uri.Port, "POST", "DM", requestId, modelRequest.GetDataModel().Name + "/" + modelRequest.ActionName, 0, logType, status, receiveLength);
		}

		public static event Action<string> LogMessage;

		/// <summary>
		/// Writes ten tab-separated fields in a fixed order, and only when LogMessage has
		/// subscribers.
		/// </summary>
		private static void InternalLogMessage(string host, int port, string method, string handler, int requestId = 0, string pathAndQuery = "", int sendLength = 0, string logType = "UNKNOWN", string status = "", int receiveLength = 0)
		{
			if (LogMessage != null)
			{
				string [] parts = { host, port.ToString(), method, handler, requestId.ToString(), pathAndQuery, sendLength.ToString(), logType, status, receiveLength.ToString() };
				LogMessage(string.Join("\t", parts));
			}
		}
		
		// constants
		public const int RetryCount = 3;
		
		// static
		[ThreadStatic] private static MD5 md5;
		/// <summary>
		/// Index equals requestId; answered requests stay in the list until ResetCache.
		/// </summary>
		private static List<DataModelRequest> requestQueue = new List<DataModelRequest>();
		/// <summary>
		/// Keyed by GetQueryId; filled by find replies only while UseCache is on.
		/// </summary>
		private static Dictionary<string, DataMatrix> requestCache = new Dictionary<string, DataMatrix>();
		
		public static bool UseCache = false;
		public static string ProtocolName = "protocol_domain_model";
		
		private static JsonRequest HitchHikerJsonRequest = null;
		private static DateTime LastHitchHikerJsonRequestSent = DateTime.Now;
		public static bool EnableHitchHikersRequests = false;
		public static int MaxHitchHikersRequests = 10;
		public static int HitchHikersRequestsTimeout = 10;
		
		private static bool IsInited = false;

		// members
		private DataModel dataModel;
		private string actionName;
		private DataModel.Conditions parameters;
		private DataModel.Conditions options;
		
		private DataModel.DataMatrixHandler dataMatrixHandler;
		private DataModel.JsonResponseHandler jsonResponseHandler;
		private int page = 1;
		private int limit;
		private string order;
		
		/// <summary>
		/// -1 means unknown, 0 means not yet fetched, and a value above 0 is the server's count.
		/// </summary>
		private int total;
		private DataModel.HeaderList select;
		private object bind;
		private int priority;
		
		public Action<Exception[]> ErrorHandler;
		public bool IsPersistent;
		public bool SetTimeOut;
		/// <summary>
		/// Number of one-second checks before the timeout error is raised.
		/// </summary>
		public int TimeOutCount;
		/// <summary>
		/// Set by the Handle methods and read by the TimeOut coroutine to stop waiting.
		/// </summary>
		private bool SuccessfulComeBack;
		private bool IsTimeOut;
		
		public delegate DataModelRequest ExecuteFunction(DataModelRequest modelRequest);
		public enum RequestPriority : int
		{
			HitchHiker = -10,
			Low = -5,
			Default = 0,
			Medium = 5,
			High = 10
		}
	}
}
