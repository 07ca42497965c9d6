/*
 * Keeps requests made while offline in a list mirrored to a JSON file, and sends them one at a
 * time. Add appends a request, saves and tries a send. A finished send removes its request, saves
 * and starts the next, while IsSending keeps only one request in flight. The list property loads
 * the file on first access, and Init loads it as well and hooks the connection-available event to
 * resume sending. Tokens let callers ask with HasToken whether a stored request is still pending.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using EvdaFen.IO;
using EvdaFen.Net.Protocol;

using UnityEngine;

namespace EvdaFen.Net.Datamodel
{
	public class PersistentModelRequest
	{
		private static List<PersistentModelRequest> _persistentModelRequests;
		private static string _filePath;
		
		/// <summary>
		/// A given token is kept, as when Load restores entries; otherwise a new one is hashed from
		/// the time, priority and data.
		/// </summary>
		public PersistentModelRequest(RequestParams Data, int Priority = 0, string Token = null)
		{
			this.Data = Data;
			this.Priority = Priority;
			if (string.IsNullOrEmpty(Token))
			{
				this.Token = MakeToken(this);
			}
			else
			{
				this.Token = Token;
			}
		}
		
		public int Priority { get; private set; }
		public RequestParams Data { get; private set; }
		public string Token { get; private set; }
		
		public Hashtable ToHashtable()
		{
			Hashtable result = new Hashtable();
			result.Add("Priority", Priority);
			result.Add("Token", Token);
			result.Add("Data", Data.ToHashtable());
			return result;
		}
		
		/// <summary>
		/// Includes the current time string, so identical data stored at different times get
		/// different tokens. Each pair is written in KeyValuePair form "[key, value]".
		/// </summary>
		private static string MakeToken(PersistentModelRequest request)
		{
			StringBuilder tokenString = new StringBuilder();
			tokenString.AppendFormat("__time:{0};", DateTime.Now.ToString());
			tokenString.AppendFormat("__priority:{0};", request.Priority);
			foreach (KeyValuePair<string, object> pair in request.Data)
			{
				tokenString.AppendFormat("{0}:{1};", pair.Key, pair.ToString());
			}
			return DataModelRequest.Md5Hash(tokenString.ToString());
		}

		private static List<PersistentModelRequest> PersistentModelRequests
		{
			get
			{
				if (_persistentModelRequests == null) Load();
				return _persistentModelRequests;
			}
		}

		/// <summary>
		/// Saves before sending, so the request is on disk before any attempt to deliver it.
		/// </summary>
		public static void Add(PersistentModelRequest request)
		{
			lock(_persistentModelRequests)
			{
				_persistentModelRequests.Add(request);
				// save
				Save();
				// send next request
				SendNext();
			}
		}
		
		public static bool HasToken(string token)
		{
			lock(PersistentModelRequests)
			{
				return PersistentModelRequests.Any(r => r.Token == token);
			}
		}
		
		public static void Remove(PersistentModelRequest request)
		{
			lock(PersistentModelRequests)
			{
				PersistentModelRequests.Remove(request);
				Save();
			}
		}
		
		private static string FilePath
		{
			get
			{
				if (string.IsNullOrEmpty(_filePath))
				{
					_filePath = StoragePath.Instance.GetSecureDocumentPath("persistent-model-request.json");
				}
				return _filePath;
			}
		}
		
		/// <summary>
		/// Copies the list under the lock and serializes the copy outside it. Each entry becomes a
		/// table of Priority, Token and Data; any error is logged and the save is abandoned.
		/// </summary>
		private static void Save()
		{
			if (StoragePath.Instance == null) return;
			ArrayList list;
			try
			{
					PersistentModelRequest[] pmrs = null;
				lock (PersistentModelRequests)
				{
					pmrs = PersistentModelRequests.ToArray();
				}
				list = new ArrayList();
				foreach (PersistentModelRequest request in pmrs)
				{
					list.Add(request.ToHashtable());
				}
				File.WriteAllText(FilePath, MiniJSON.jsonEncode(list));
			}
			catch (Exception ex)
			{
				EvdaFenDebugTrace.TaggedError("PersistentModelRequest", ex.ToString(), ex);
				return;
			}
		}
		
		private static void Load()
		{
			// Without a storage path nothing is created, and the list stays null.
			if (StoragePath.Instance == null) return;

			_persistentModelRequests = new List<PersistentModelRequest>();
			if (!File.Exists(FilePath)) return;
			try
			{
				lock (_persistentModelRequests)
				{
						ArrayList list = MiniJSON.jsonDecode(File.ReadAllText(FilePath)) as ArrayList;
					if (list != null)
					{
						foreach (object obj in list)
						{
							Hashtable ht = obj as Hashtable;
							if (ht != null)
							{
								RequestParams rp = new RequestParams();
								int priority = 0;
								string token = null;
								// A missing or unparsable Priority falls back to 0.
								if (ht.ContainsKey("Priority") && !int.TryParse(ht["Priority"].ToString(), out priority)) priority = 0;
								if (ht.ContainsKey("Token")) token = Convert.ToString(ht["Token"]);
								if (ht.ContainsKey("Data"))
								{
									Hashtable dataht = ht["Data"] as Hashtable;
									if (dataht != null)
									{
										foreach (object key in dataht.Keys)
											rp.Add(key.ToString(), dataht[key]);
									}
								}
								// Entries with no data or no token are discarded, since they can
								// be neither sent nor matched by HasToken.
								if (rp.Count > 0 && !string.IsNullOrEmpty(token))
								{
									_persistentModelRequests.Add(new PersistentModelRequest(rp, priority, token));
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				EvdaFenDebugTrace.TaggedError("PersistentModelRequest", ex.ToString(), ex);
				return;
			}
		}
		
		/// <summary>
		/// Returns without sending while another request is in flight or no connection is
		/// available. The reply callback clears the in-flight state before calling back and always
		/// reports the reply as handled.
		/// </summary>
		private static void Send(PersistentModelRequest persistentModelRequest,
			Action<PersistentModelRequest, JsonResponse> callback = null, JsonRequest jsonRequest = null)
		{
            Debug.LogError("This is weird!!!!!!!!!!!!!!!!!!!!!! Must not happen!!");
			if (IsSending) return;
			if (persistentModelRequest != null && HttpRequest.IsInternetConnectionAvailable)
			{
				IsSending = true;
				CurrentRequest = persistentModelRequest;
				HttpRequestControl.Protocol(DataModelRequest.ProtocolName, persistentModelRequest.Data, (JsonResponse jsonResponse) =>
				{
					IsSending = false;
					CurrentRequest = null;
					if (callback != null) callback(persistentModelRequest, jsonResponse);
					return true;
				}, null, persistentModelRequest.Priority, jsonRequest);
			}
		}
		
		/// <summary>
		/// Removes the request whatever the reply contains, then moves on to the next one.
		/// </summary>
		private static void OnSendComplete(PersistentModelRequest PersistentModelRequest, JsonResponse JsonResponse)
		{
			Remove(PersistentModelRequest);
			SendNext();
		}

		private static void SendNext()
		{
			SendNextNow();
		}
		
		private static void SendNextNow()
		{
			if (IsSending) return;
			if (PersistentModelRequests.Count > 0)
			{
				// Always takes the oldest stored request; Priority only affects the HTTP send.
				PersistentModelRequest next = PersistentModelRequests[0];
				Send(next, OnSendComplete);
			}
		}
		
		private static bool IsSending = false;
		private static PersistentModelRequest CurrentRequest = null;
		
		private static void OnInternetConnectionAvailable()
		{
			SendNext();
		}
		
		private static bool IsInited = false;
		
		public static void Init()
		{
			if (IsInited) return;
			IsInited = true;
			Load();
			HttpRequest.OnInternetConnectionAvailable += OnInternetConnectionAvailable;
		}
	}
}
