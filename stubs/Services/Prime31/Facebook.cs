// Stand-in for Prime31's social network plugin (Facebook, FacebookCombo, FacebookAndroid, FacebookManager, FacebookMeResult, P31Error).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    /// <summary>No account is ever signed in: logins fail as if the user closed the dialog.</summary>
    public static class FacebookCombo
    {
        public static void init() { Console.WriteLine("[Facebook] init"); }

        public static void login() { loginWithReadPermissions(new string[0]); }

        public static void loginWithReadPermissions(string[] permissions)
        {
            Console.WriteLine("[Facebook] login: no account on this machine");
            FacebookManager.loginFailedEvent?.Invoke(new P31Error("Login cancelled: no account on this machine"));
        }

        public static void logout() { Facebook.instance.accessToken = null; }

        public static string getAccessToken() { return Facebook.instance.accessToken; }

        public static bool isSessionValid() { return false; }

        /// <summary>
        /// Only the event name is logged and the parameters are ignored. Prime31 sends them with
        /// the app event.
        /// </summary>
        public static void logEvent(string eventName, Dictionary<string, object> parameters)
        {
            Console.WriteLine("[Facebook] event " + eventName);
        }

        public static void logPurchaseEvent(double amount, string currency)
        {
            Console.WriteLine("[Facebook] purchase event " + amount + " " + currency);
        }
    }

    public static class FacebookAndroid
    {
        /// <summary>
        /// Both settings are dropped here, since no login dialog is ever shown. Prime31 passes them
        /// to the Android Facebook SDK.
        /// </summary>
        public static void setSessionLoginBehavior(FacebookSessionLoginBehavior behavior) { }

        public static void setDefaultAudience(FacebookSessionDefaultAudience audience) { }
    }

    public enum FacebookSessionLoginBehavior { LoginBehaviorForcingWebView }

    public enum FacebookSessionDefaultAudience { Everyone }

    public static class FacebookManager
    {
        public static Action sessionOpenedEvent;
        public static Action preLoginSucceededEvent;
        public static Action<P31Error> loginFailedEvent;
        public static Action<object> graphRequestCompletedEvent;
        public static Action<P31Error> graphRequestFailedEvent;
    }

    /// <summary>The graph client: without a session every request fails.</summary>
    public class Facebook
    {
        public static readonly Facebook instance = new Facebook();

        public string accessToken;

        public void prepareForMetroUse(GameObject gameObject, MonoBehaviour behaviour) { }

        public void getMe(Action<P31Error, FacebookMeResult> completionHandler)
        {
            completionHandler(new P31Error("Not logged in"), null);
        }

        public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
        {
            completionHandler(null);
        }

        /// <summary>
        /// completionHandler runs before this method returns. With Prime31 it runs after a round
        /// trip to the server.
        /// </summary>
        public void checkSessionValidityOnServer(Action<bool> completionHandler)
        {
            completionHandler(false);
        }
    }

    public class FacebookMeResult
    {
        public string id;
        public string name;
    }

    public class P31Error
    {
        public string message;

        public P31Error(string message) { this.message = message; }

        public override string ToString() { return message; }
    }
}
