using EvdaFen.Net.Protocol;
using System;

namespace EvdaFen.Net.Service
{
	/// <summary>
	/// Session state is kept in the PHPSESSID cookie. Login, logout and keep-alive all go to module
	/// "protocol_session" with an "action" parameter.
	/// </summary>
	public static class Session
	{
		private static string _SessionID = string.Empty;
		/// <summary>
		/// Gets the session id.
		/// </summary>
		/// <value>The session id.</value>
		public static string SessionId
		{
			get 
			{
				try
				{
					// Once a cookie read has thrown, the id stays "Default" for the life of the
					// process and the cookie is no longer read, so IsSessionStarted stays true.
					if (_SessionID == "Default")
					{
						return _SessionID;
					}
					else
					{
						return HttpCookie.Get("PHPSESSID");
					}
				}
				catch (Exception)
				{
					_SessionID = "Default";
					return _SessionID;
				}
			}
			private set 
			{
				try
				{
					// Write failures are swallowed, and the cookie keeps its previous value.
					HttpCookie.Set("PHPSESSID", value);
				}
				catch (Exception)
				{
					
				}
			}
		}
		/// <summary>
		/// Gets a value indicating whether this instance is session started.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is session started; otherwise, <c>false</c>.
		/// </value>
		public static bool IsSessionStarted
		{
			// True for any non-empty id, including "Default".
			get { return !string.IsNullOrEmpty(Session.SessionId); }
		}
		/// <summary>
		/// Inits this instance.
		/// </summary>
		public static void Init()
		{
			// Init and Stop both set the cookie to an empty string.
			Session.SessionId = string.Empty;
		}
		/// <summary>
		/// Starts the specified PHP sess id.
		/// </summary>
		/// <param name="phpSessId">The PHP sess id.</param>
		public static void Start(string phpSessId)
		{
			Session.SessionId = phpSessId;
		}
		/// <summary>
		/// Stops this instance.
		/// </summary>
		public static void Stop()
		{
			Session.SessionId = string.Empty;
		}
		/// <summary>
		/// Keeps the session alive.
		/// </summary>
		public static void KeepAlive()
		{
			Session.KeepAlive(null);
		}
		/// <summary>
		/// Keeps the session alive.
		/// </summary>
		/// <param name="callbackHandler">The callback handler.</param>
		public static void KeepAlive(JsonResponse.CallbackHandler callbackHandler)
		{
			// These calls only send the request. In this class the cookie changes only through
			// Init, Start and Stop.
			RequestParams jsonRequest = new RequestParams();
			jsonRequest.Add("action", "keepalive");
			HttpRequestControl.Protocol("protocol_session", jsonRequest, callbackHandler);
		}
		/// <summary>
		/// Logins the specified username.
		/// </summary>
		/// <param name="username">The username.</param>
		/// <param name="password">The password.</param>
		public static void Login(string username, string password)
		{
			Session.Login(username, password, null);
		}
		/// <summary>
		/// Logins the specified username.
		/// </summary>
		/// <param name="username">The username.</param>
		/// <param name="password">The password.</param>
		/// <param name="callbackHandler">The callback handler.</param>
		public static void Login(string username, string password, JsonResponse.CallbackHandler callbackHandler)
		{
			RequestParams jsonRequest = new RequestParams();
			jsonRequest.Add("action", "login");
			jsonRequest.Add("username", username);
			jsonRequest.Add("password", password);
			HttpRequestControl.Protocol("protocol_session", jsonRequest, callbackHandler);
		}
		/// <summary>
		/// Logouts this instance.
		/// </summary>
		public static void Logout()
		{
			Session.Logout(null);
		}
		/// <summary>
		/// Logouts the specified callback handler.
		/// </summary>
		/// <param name="callbackHandler">The callback handler.</param>
		public static void Logout(JsonResponse.CallbackHandler callbackHandler)
		{
			RequestParams jsonRequest = new RequestParams();
			jsonRequest.Add("action", "logout");
			HttpRequestControl.Protocol("protocol_session", jsonRequest, callbackHandler);
		}
	}
}
