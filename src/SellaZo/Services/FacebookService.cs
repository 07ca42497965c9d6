/*
 * Wraps the Prime31 Facebook plugin for login, logout, reading the player's Graph profile and
 * fetching their profile picture. Init subscribes private handlers to the plugin's static events.
 * A successful login copies the access token into the Facebook singleton and then requests the
 * "me" graph. Results come back through public delegates that callers assign. The Facebook id is
 * persisted in UserConfigService, and the value "none" means logged out.
 */
using System;
using Prime31;
using UnityEngine;

namespace SellaZo.Services
{
    /// <summary>
    /// Read permission names, passed as strings to LogInWithReadPermissions.
    /// </summary>
    public class FacebookReadPermission {
        public static readonly string
            EMAIL = "email",
                USER_FRIENDS = "user_friends";
    }

    public class FacebookPublishPermission {
        public static readonly string
            PUBLISH_ACTION = "publish_actions";
    }

    /// <summary>
    /// Keeps the current session's profile data in public fields and tells listeners through
    /// delegates, which stay null until a caller assigns them.
    /// </summary>
    public class FacebookService {
        public string
            ProfilePath = string.Empty;

        public FacebookMeResult
            Me;
        public Texture2D
            ProfilePic;

        public delegate void ProfilePicChangeDelegate(Texture2D tex);
        public delegate void MeChangeDelegate(FacebookMeResult me);

        public ProfilePicChangeDelegate
            OnProfilePicChanged;
        public MeChangeDelegate
            OnMeChanged;
        public delegate void LogInSuceededDelegate();
        public delegate void LogInFailureDelegate(P31Error p31er);
        public LogInSuceededDelegate
            OnLogInSuceeded;
        public LogInFailureDelegate
            OnLoginFailure;

        public bool
            Inited = false;
        
        /// <summary>
        /// "none" is the logged-out sentinel that IsLoggedIn checks for and that LogOut restores.
        /// </summary>
        private string _FacebookId = "none";
        public string FacebookId {
            get {
                // A stored config value always wins over the field, so an id saved in an earlier
                // run counts as logged in before any login event fires.
                if (UserConfigService.Instance.HasKey(UserConfigKey.facebookId)) {
                    this._FacebookId = UserConfigService.Instance.GetString(UserConfigKey.facebookId);
                }

                return this._FacebookId;
            }

            set {
                this._FacebookId = value;
                // Persisting here means LogOut's reset to "none" also survives a restart.
                UserConfigService.Instance.SetString(UserConfigKey.facebookId, value);

                Debug.LogError("facebook id : " + value);
            }
        }
        #region init
        /// <summary>
        /// Must run before LogIn, or login results reach no handler. Calling it twice subscribes
        /// every handler twice, so each callback would then fire twice per event.
        /// </summary>
        public void Init() {
            FacebookManager.preLoginSucceededEvent += OnLogInSuceededEvent;
            // Subscribed after OnLogInSuceededEvent, so the access token is copied into
            // Facebook.instance before the getMe request is sent.
            FacebookManager.preLoginSucceededEvent += GetMyGraph;
            FacebookManager.loginFailedEvent += OnLoginFailedEvent;
            FacebookManager.graphRequestCompletedEvent += GraphRequestCompletedEvent;
            FacebookManager.graphRequestFailedEvent += GraphRequestFailedEvent;
            FacebookManager.sessionOpenedEvent += SessionOpenedEvent;
            FacebookCombo.init();
            this.Inited = true;
        }

        private void SessionOpenedEvent() {
            Debug.Log("Facebook Session opened event");
        }
        private void GraphRequestCompletedEvent(object obj) {
        }

        private void GraphRequestFailedEvent(object obj) {
        }

        public void SetSessionLoginBehavior() {
            FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.LoginBehaviorForcingWebView);
        }

        public void SetDefaultAudience() {
            FacebookAndroid.setDefaultAudience(FacebookSessionDefaultAudience.Everyone);
        }
        #endregion
        public bool IsLoggedIn {
            get { return !string.Equals(FacebookId, "none"); }
        }

        /// <summary>
        /// Applies the same audience and forced web-view settings as SetDefaultAudience and
        /// SetSessionLoginBehavior, then starts the plugin login.
        /// </summary>
        public void LogIn() {
            FacebookAndroid.setDefaultAudience(FacebookSessionDefaultAudience.Everyone);
            FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.LoginBehaviorForcingWebView);
            FacebookCombo.login();
        }

        public void LogInWithReadPermissions(params string[] facebookReadPermission)
        {
            FacebookCombo.loginWithReadPermissions(facebookReadPermission);
        }

        /// <summary>
        /// Clears local state, then raises both change delegates with null so listeners can clear
        /// their views.
        /// </summary>
        public void LogOut() {
            FacebookCombo.logout();
            FacebookId = "none";
            Me = null;
            ProfilePic = null;
            if (OnProfilePicChanged != null) {
                OnProfilePicChanged(null);
            }
            if (OnMeChanged != null) {
                OnMeChanged(null);
            }
        }

        public string GetAccessToken() {
            return FacebookCombo.getAccessToken();
        }

        /// <summary>
        /// On an error or a null result, Me is left as it was and OnMeChanged is not raised.
        /// </summary>
        public void GetMyGraph() {
            Facebook.instance.getMe((error, result) => {
                if (error != null) { Debug.LogError(error); return; }
                if (result == null) { Debug.LogError(result); return; }
                
                Me = result;
                if (OnMeChanged != null)
                {
                    OnMeChanged(Me);
                }
            });
        }

        /// <summary>
        /// Needs Me to be set, for example after OnMeChanged has fired, because Me.id is read at
        /// once. If no texture arrives, listeners still get the previous ProfilePic.
        /// </summary>
        public void GetProfilePic() {
            ProfilePath = "http://graph.facebook.com/" + Me.id +
                "/picture?type=small";
            Facebook.instance.fetchProfileImageForUserId(Me.id, (tex) => {
                if (tex != null) {
                    tex.name = Me.name;
                    ProfilePic = tex;
                }
                if (OnProfilePicChanged != null) {
                    OnProfilePicChanged(ProfilePic);
                }
            });
        }

        private void OnLogInSuceededEvent() {
            Facebook.instance.accessToken = GetAccessToken();
            if (OnLogInSuceeded != null) {
                OnLogInSuceeded();
            }
        }

        private void OnLoginFailedEvent(P31Error obj) {
            if (OnLoginFailure != null) {
                OnLoginFailure(obj);
            }
        }

        /// <summary>
        /// Forwards the plugin's server-side validity check. A null callback means the result is
        /// dropped.
        /// </summary>
        public void IsSessionValid(Action<bool> callback) {
            Facebook.instance.checkSessionValidityOnServer(delegate(bool isValid)
            {
                if (callback != null)
                {
                    callback(isValid);
                }
            });
        }
    }
}
