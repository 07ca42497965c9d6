/*
 * Wraps a realtime ORTC client for club chat. The constructor sets up the client and hooks its
 * connection and subscription events. Connect resolves the club and Facebook services before
 * opening the connection, and _ClubService is only assigned there, so helpers that read the
 * current club need Connect to have run first. Subscribing stores one receive callback per full
 * channel name and marks the channel as pending until the client confirms it. Incoming messages
 * are parsed into ChatInfo and routed to that callback, and join and leave messages also go to
 * per-channel club handlers. The Send helpers build ChatInfo messages with escaped text and
 * publish them as JSON to the current club's channel.
 */
using Cirrious.CrossCore;
using EvdaFen.Data;
using SellaZo.Services;
using Realtime.Ortc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ChatService : IDataAccessObject, INotifyPropertyChanged
{
    // Fields
    public readonly string URL = EvdaFen.Net.HttpRequest.ServerUrl + "ortc/";
    /// <summary>
    /// Both URLs are built once per instance from the server URL plus the ortc/ path, and Connect
    /// chooses between them with _UseSSL.
    /// </summary>
    public readonly string URLSSL = EvdaFen.Net.HttpRequest.ServerUrl + "ortc/";
    /// <summary>
    /// Because this is true, Connect sets ClusterUrl on the client rather than Url.
    /// </summary>
    public readonly bool ClientIsCluster = true;
    public readonly string ApplicationKey = "YOUR_APPLICATION_KEY";
    public readonly string PrivateKey = "YOUR_PRIVATE_KEY";
    public readonly string AuthToken = "YOUR_AUTH_TOKEN";
    public readonly string Name = "ChatGuest";
    public readonly string AdminChannel = "OMG_AdminChannel";
    public readonly int ReconnectWaitTime = 10;
    /// <summary>
    /// Each counter only grows: TriedConnect on every attempt that reaches the client,
    /// ConnectedCount and DisconnectedCount on the matching events, and ConnectExceptionCount on
    /// every client exception. Nothing here resets them.
    /// </summary>
    public int TriedConnect;
    public int ConnectedCount;
    public int DisconnectedCount;
    public int ConnectExceptionCount;
    public static readonly int MSG_LIMIT = 150;
    /// <summary>
    /// Keyed by the full channel name (AppCode_clubId), with at most one callback per channel.
    /// Subscribing again replaces the stored callback.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, OnReceiveDelegate> OnMessageCallBack = new System.Collections.Generic.Dictionary<string, OnReceiveDelegate>();
    private ClubService _ClubService;
    private FacebookService _FacebookService;
    /// <summary>
    /// Holds the channels the client has confirmed through OnSubscribed, and loses each one again
    /// when OnUnsubscribed fires.
    /// </summary>
    private List<string> SubscribedChannels = new List<string>();
    private bool Inited;

    /// <summary>
    /// Keyed by channel name, like OnLeaveClub. Connect swaps both dictionaries for empty ones on
    /// every fresh connection, so handlers added earlier must be registered again afterwards.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, Action<ChatInfo>> OnJoinClub = new System.Collections.Generic.Dictionary<string, Action<ChatInfo>>();

    public System.Collections.Generic.Dictionary<string, Action<ChatInfo>> OnLeaveClub = new System.Collections.Generic.Dictionary<string, Action<ChatInfo>>();

    /// <summary>
    /// These start as empty delegates so the event handlers can call Invoke without a null check,
    /// unless a caller assigns null.
    /// </summary>
    public Action OnConnectedRealtime = delegate()
    {
    };

    public Action OnDisconnectedRealtime = delegate()
    {
    };

    public Action<Exception> OnExceptionedRealtime = delegate(Exception ex)
    {
    };

    /// <summary>
    /// May be null. Send checks it before calling and then drops the message.
    /// </summary>
    public Action NoConnectionCallBack;

    /// <summary>
    /// Cleared by an exception whose message mentions SSL. Nothing here sets it back to true.
    /// </summary>
    private bool _UseSSL = true;
    // Properties
    public IOrtcClient _Ortc;

    /// <summary>
    /// Full channel names for which Subscribe has been requested but not yet confirmed. This keeps
    /// SubscribeChannel from subscribing twice while a request is in flight.
    /// </summary>
    private List<string> _SubscribingChannel = new List<string>();

    private List<string> SubscribingChannel = new List<string>();

    private bool needDisconnect;

    /// <summary>
    /// Reports false when no client exists, and otherwise passes through the client's own state.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            if (this._Ortc == null)
            {
                return false;
            }
            else
            {
                return this._Ortc.IsConnected;
            }
        }
    }

    public bool IsConnecting
    {
        get
        {
            if (this._Ortc == null)
            {
                return false;
            }
            else
            {
                return this._Ortc.IsConnecting;
            }
        }
    }
    #region Proertychanged

    /// <summary>
    /// The lambda names IsConnected for the RaisePropertyChanged helper, which receives this
    /// instance's PropertyChanged event.
    /// </summary>
    public void RaiseIsConnectedPropertyChanged()
    {
        Expression<Func<bool>> n = (() => (this.IsConnected));
        this.RaisePropertyChanged(n, this.PropertyChanged);
    }
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
    /// <summary>
    /// ConfigureOrtc runs before the factory creates the client. Every client event is hooked once,
    /// here, so later Connect calls reuse the same handlers.
    /// </summary>
    public ChatService()
        : base()
    {
        UnityOrtcStartup.ConfigureOrtc();
        _Ortc = OrtcFactory.Create();
        _Ortc.OnConnected += new OnConnectedDelegate(this.ortc_OnConnected);
        _Ortc.OnDisconnected += new OnDisconnectedDelegate(this.ortc_OnDisconnected);
        _Ortc.OnReconnecting += new OnReconnectingDelegate(this.ortc_OnReconnecting);
        _Ortc.OnReconnected += new OnReconnectedDelegate(this.ortc_OnReconnected);
        _Ortc.OnSubscribed += new OnSubscribedDelegate(this.ortc_OnSubscribed);
        _Ortc.OnUnsubscribed += new OnUnsubscribedDelegate(this.ortc_OnUnsubscribed);
        _Ortc.OnException += new OnExceptionDelegate(this.ortc_OnException);
        _Ortc.ConnectionTimeout = 5;
        _Ortc.HeartbeatActive = false;
        _Ortc.AnnouncementSubChannel = "OMG_Announce";
    }

    /// <summary>
    /// Handles three cases. If already connected, it re-raises the IsConnected change so listeners
    /// can refresh, then returns. If a connection is in progress, it returns without doing
    /// anything. Otherwise it resets state and starts a new connection.
    /// </summary>
    public void Connect(string userId)
    {
        if (this.IsConnected)
        {
            GameController.Instance.LogWarning("Connected realtime");
            this.RaiseIsConnectedPropertyChanged();
            return;
        }
        else if (this.IsConnecting)
        {
            GameController.Instance.LogWarning("Connecteing realtime");

            return;
        }
        else
        {
            this.OnJoinClub = new System.Collections.Generic.Dictionary<string, Action<ChatInfo>>();
            this.OnLeaveClub = new System.Collections.Generic.Dictionary<string, Action<ChatInfo>>();
            // If a service is not registered, TryResolve leaves the field null, and later reads of
            // MyClubInfo or Me will fail.
            Mvx.TryResolve<ClubService>(out _ClubService);
            Mvx.TryResolve<FacebookService>(out _FacebookService);
            GameController.Instance.LogWarning("Log With Name: " + userId);
            // The user id is sent as connection metadata, so the server can associate this
            // connection with the user.
            _Ortc.ConnectionMetadata = userId;
            if (ClientIsCluster)
            {
                // _UseSSL starts true and is cleared only by an SSL exception, so this picks the SSL
                // URL unless that fallback has happened.
                _Ortc.ClusterUrl = this._UseSSL ? URLSSL : URL;
                GameController.Instance.LogWarning("USING URL: " + _Ortc.ClusterUrl);
            }
            else
            {
                _Ortc.Url = this._UseSSL ? URLSSL : URL;
                GameController.Instance.LogWarning("USING URL: " + _Ortc.Url);
            }
            TriedConnect++;

            // The result is not returned here; it arrives through ortc_OnConnected or
            // ortc_OnException.
            _Ortc.Connect(this.ApplicationKey, this.AuthToken);


        }
    }

    /// <summary>
    /// Only the client is told to disconnect. Callback dictionaries and pending lists are left as
    /// they are.
    /// </summary>
    public void Disconnect()
    {
        _Ortc.Disconnect();
    }


    public delegate void OnReceiveDelegate(ChatInfo info);

    /// <summary>
    /// The general per-channel callback runs first for every message type. Join and leave messages
    /// then also reach OnJoinClub or OnLeaveClub. For example, a JOIN_CLUB message on AppCode_42
    /// invokes OnMessageCallBack["AppCode_42"] and then OnJoinClub["AppCode_42"].
    /// </summary>
    private void OnClubMessageReceived(string channel, string message)
    {
        ChatInfo info = new ChatInfo(message);

        if (OnMessageCallBack.ContainsKey(channel))
        {
            OnMessageCallBack[channel].Invoke(info);
        }

        // Any type not listed, such as LIKE_MESSAGE, matches no case and is seen only by the
        // general callback above.
        switch (info.MessageType)
        {
            case ChatType.CHAT_MESSAGE:
                break;
            case ChatType.JOIN_CLUB:
                if (OnJoinClub.ContainsKey(channel))
                {
                    OnJoinClub[channel].Invoke(info);
                }

                break;
            case ChatType.LEAVE_CLUB:
                if (OnLeaveClub.ContainsKey(channel))
                {
                    OnLeaveClub[channel].Invoke(info);
                }

                break;
            case ChatType.DELETE_MESSAGE:
                break;
            case ChatType.EVENT_MESSAGE:
                break;
            case ChatType.OUTFIT_MESSAGE:
                break;
            case ChatType.BOUTIQUE_MESSAGE:
                break;
            case ChatType.CHANGE_LEADER:
                break;
            case ChatType.UPDATE_CLUB:
                break;
        }
    }


    /// <summary>
    /// The stored entries are full channel names, so ClubChannelName passes them through unchanged.
    /// Entries leave SubscribedChannels only when the client reports OnUnsubscribed, and the whole
    /// callback map is replaced afterwards.
    /// </summary>
    public void UnSubscribeAllChannel()
    {
        foreach (string id in SubscribedChannels)
        {
            UnSubscribeChannel(id);
        }

        OnMessageCallBack = new Dictionary<string, OnReceiveDelegate>();
    }
    /// <summary>
    /// Accepts either a raw club id or a full channel name. The callback and pending marker are
    /// removed before the client unsubscribes, so a message that arrives in between reaches no
    /// general callback. Join and leave handlers still fire for it.
    /// </summary>
    public void UnSubscribeChannel(string clubId)
    {
        UnityEngine.Debug.LogError("remove: " + clubId);
        string channelName = ClubChannelName(clubId);
        if (OnMessageCallBack.ContainsKey(channelName))
        {
            UnityEngine.Debug.LogError("removed: " + channelName);
            OnMessageCallBack.Remove(channelName);
        }
        if (_SubscribingChannel.Contains(channelName))
        {
            _SubscribingChannel.Remove(channelName);
        }
        _Ortc.Unsubscribe(channelName);
    }
    /// <summary>
    /// Expects the full channel name, not a raw club id.
    /// </summary>
    private bool IsSubscribing(string id)
    {
        if (this._SubscribingChannel.Contains(id))
        {
            return true;
        }
        return false;
    }
    public bool IsSubscribed(string id)
    {

        return this._Ortc.IsSubscribed(ClubChannelName(id));
    }
    /// <summary>
    /// Reads the current club id from the club service, which must be resolved and must have club
    /// info.
    /// </summary>
    public void SubscribeClubChannel(OnReceiveDelegate onMessageCallBack)
    {

        string id = this._ClubService.MyClubInfo.ClubId;
        SubscribeChannel(id, onMessageCallBack);
    }
    /// <summary>
    /// A channel still pending returns early and keeps its old callback. Otherwise the callback is
    /// stored or replaced, and Subscribe is called only if the client is not yet subscribed. On a
    /// channel that is already live, this call therefore just swaps the callback.
    /// </summary>
    public void SubscribeChannel(string clubId, OnReceiveDelegate onMessageCallBack)
    {
        string id = ClubChannelName(clubId);

        if (IsSubscribing(id))
        {
            GameController.Instance.LogWarning("Subscribing: " + id);
            return;
        }
        GameController.Instance.LogWarning("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~SubscribeChannel: " + id);

        if (OnMessageCallBack.ContainsKey(id) == false)
        {
            OnMessageCallBack.Add(id, onMessageCallBack);
        }
        else OnMessageCallBack[id] = onMessageCallBack;

        if (!_Ortc.IsSubscribed(id))
        {
            _SubscribingChannel.Add(id);
            _Ortc.Subscribe(id, true, OnClubMessageReceived);
        }
    }

    /// <summary>
    /// Sends a bare UPDATE_CLUB notice with no user, text or message id.
    /// </summary>
    public void SendUpdateClubInfo()
    {
        ChatInfo info = new ChatInfo();
        info.MessageType = ChatType.UPDATE_CLUB;
        this.Send(info);
    }

    /// <summary>
    /// The text is percent-escaped, so a display name "Ann" gives "Ann%20has%20left%20the%20club".
    /// Name is left empty, and the user shows up through UserId and ProfilePic.
    /// </summary>
    public void SendLeaveClub(UserProfile profile)
    {
        ChatInfo info = new ChatInfo();
        info.MessageType = ChatType.LEAVE_CLUB;
        info.UserId = profile.user_id;
        info.MessageId = this.NewMessageId();
        info.Name = string.Empty;
        info.Message = System.Uri.EscapeDataString(string.Format("{0} has left the club", profile.user_display_name));
        info.CanLike = false;
        info.IsLeader = false;
        info.ProfilePic = profile.profile_picture_url;
        Send(info);
    }

    public void SendJoinClub(UserProfile profile)
    {
        ChatInfo info = new ChatInfo();
        info.MessageType = ChatType.JOIN_CLUB;
        info.Name = string.Empty;
        info.UserId = profile.user_id;
        info.MessageId = this.NewMessageId();
        info.Message = System.Uri.EscapeDataString(string.Format("{0} has joined.  Welcome!", profile.user_display_name));
        info.CanLike = false;
        info.IsLeader = false;
        info.ProfilePic = profile.profile_picture_url;
        this.Send(info);
    }
    /// <summary>
    /// Unlike join and leave, this sets Name to the new leader's display name. IsLeader stays false
    /// on the message itself.
    /// </summary>
    public void SendChangeLeader(UserProfile profile)
    {
        ChatInfo info = new ChatInfo();
        info.MessageType = ChatType.CHANGE_LEADER;
        info.Name = profile.user_display_name;
        info.UserId = profile.user_id;
        info.MessageId = this.NewMessageId();
        info.Message = System.Uri.EscapeDataString(string.Format("{0} become the new leader!", profile.user_display_name));
        info.CanLike = false;
        info.IsLeader = false;
        info.ProfilePic = profile.profile_picture_url;
        this.Send(info);
    }

    /// <summary>
    /// Carries only the MessageId of the message to delete, plus the flags needed for an empty
    /// picture and no likes.
    /// </summary>
    public void SendDeleteMessage(ChatInfo chatInfo)
    {
        ChatInfo info = new ChatInfo();
        info.MessageType = ChatType.DELETE_MESSAGE;
        info.MessageId = chatInfo.MessageId;
        info.CanLike = false;
        info.ProfilePic = string.Empty;
        this.Send(info);
    }

    /// <summary>
    /// The like list is the same List instance as in chatInfo, not a copy.
    /// </summary>
    public void SendLikeMessage(ChatInfo chatInfo)
    {
        ChatInfo info = new ChatInfo();
        info.MessageType = ChatType.LIKE_MESSAGE;
        info.MessageId = chatInfo.MessageId;
        info.ProfilePic = string.Empty;
        info.LikeList = chatInfo.LikeList;
        this.Send(info);
    }
    /// <summary>
    /// Returns the built message so the caller can show it locally. It is returned even when Send
    /// drops it for lack of a connection. Leader status comes from a case-insensitive comparison of
    /// club_position with "leader".
    /// </summary>
    public ChatInfo SendShareOutFitMessage(string cId, List<string> outfits, string msg, string faceAnimmationId, string bodyAnimationId, int zoomlevel, string background = "")
    {
        GameController.Instance.LogWarning("SendShareOutFitMessage");
        ChatInfo info = new ChatInfo();
        info.Name = DynamoDBService.MyUserProfile.user_display_name;
        // Send overwrites Channel with the current club channel anyway.
        info.Channel = ClubChannelName();
        info.UserId = DynamoDBService.MyUserProfile.user_id;
        info.UserLevel = DynamoDBService.MyUserProfile.user_level;
        info.MessageType = ChatType.OUTFIT_MESSAGE;
        info.MessageId = this.NewMessageId();
        info.ProfilePic = string.Empty;
        info.IsLeader = string.Equals(DynamoDBService.MyUserProfile.club_position.ToLower(), "leader");
        info.Message = System.Uri.EscapeDataString(msg);
        info.CanLike = true;
        info.CharacterId = cId;
        info.OutfitList = outfits;
        info.FaceAnimationId = faceAnimmationId;
        info.BodyAnimationId = bodyAnimationId;
        info.ZoomLevel = zoomlevel;
        info.OutfitBackgroundImage = background;

        this.Send(info);
        return info;
    }
    public ChatInfo SendShareBoutiqueMessage(string msg, string orgPath, string thumbPath)
    {
        GameController.Instance.LogWarning("SendShareBoutiqueMessage");
        ChatInfo info = new ChatInfo();
        info.Name = DynamoDBService.MyUserProfile.user_display_name;
        info.Channel = ClubChannelName();
        info.UserId = DynamoDBService.MyUserProfile.user_id;
        info.UserLevel = DynamoDBService.MyUserProfile.user_level;
        info.MessageType = ChatType.BOUTIQUE_MESSAGE;
        info.MessageId = this.NewMessageId();
        info.ProfilePic = string.Empty;
        info.IsLeader = string.Equals(DynamoDBService.MyUserProfile.club_position.ToLower(), "leader");
        info.Message = System.Uri.EscapeDataString(msg);
        info.BoutiqueThumbnailImage = thumbPath;
        info.BoutiqueImage = orgPath;
        info.CanLike = true;
        this.Send(info);
        return info;
    }
    /// <summary>
    /// The name and id come from the profile argument, but the level and leader flag always come
    /// from the signed-in user's profile. ProfilePic is set only when the Facebook service knows
    /// the current user.
    /// </summary>
    public ChatInfo SendMessage(UserProfile profile, string message)
    {
        message = System.Uri.EscapeDataString(message);
        ChatInfo info = new ChatInfo();
        info.Channel = this.ClubChannelName();
        info.UserId = profile.user_id;
        info.UserLevel = DynamoDBService.MyUserProfile.user_level;
        info.MessageType = ChatType.CHAT_MESSAGE;
        info.MessageId = this.NewMessageId();
        info.Name = profile.user_display_name;
        info.Message = message;
        info.CanLike = true;
        info.LikeList = new System.Collections.Generic.List<string>();
        info.IsLeader = DynamoDBService.MyUserProfile.IsLeader;
        if (_FacebookService.Me != null)
        {
            info.ProfilePic = _FacebookService.ProfilePath;
        }
        this.Send(info);
        return info;
    }

    /// <summary>
    /// With no connection, it notifies NoConnectionCallBack and drops the message without retrying.
    /// Otherwise it always targets the current club's channel, overwriting any Channel already set,
    /// stamps the UTC time, and sends the JSON form.
    /// </summary>
    private void Send(ChatInfo info)
    {
        if (!this.IsConnected)
        {
            if (NoConnectionCallBack != null)
            {
                NoConnectionCallBack();
            }
            return;
        }

        info.Channel = ClubChannelName();
        info.Date = System.DateTime.Now.ToUniversalTime();
        string s = info.JsonData;
        GameController.Instance.LogWarning("Send: " + s);
        this._Ortc.Send(info.Channel, s);
    }
    /// <summary>
    /// Unlike Send, this sends to any club's channel and does not check the connection first.
    /// </summary>
    public void PublishSingleMsg(string clubId, ChatInfo info)
    {
        info.Channel = ClubChannelName(clubId);
        info.Date = System.DateTime.Now.ToUniversalTime();
        string s = info.JsonData;
        this._Ortc.Send(info.Channel, s);

    }
    /// <summary>
    /// With AppCode X: "42" gives "X_42", "X_42" is returned as is, and "" gives "X_" plus the
    /// current club id. Any id containing "X_" anywhere is treated as already prefixed. A null
    /// clubId throws at Contains.
    /// </summary>
    public string ClubChannelName(string clubId = "")
    {
        if (clubId.Contains(EvdaFenApplicationDetails.CurrentDetails.AppCode + "_"))
        {
            return clubId;
        }
        return string.Format("{0}_{1}", EvdaFenApplicationDetails.CurrentDetails.AppCode, string.IsNullOrEmpty(clubId) ? _ClubService.MyClubInfo.ClubId : clubId);
    }

    /// <summary>
    /// Joins the club id, the user id and the seconds elapsed since DateTime.MinValue with the
    /// decimal point removed. For example, club "c1", user "u9" and 63800000000.25 seconds give
    /// "c1u96380000000025". Two calls within the same clock tick can therefore produce the same id.
    /// </summary>
    private string NewMessageId()
    {
        return string.Format("{0}{1}{2}", _ClubService.MyClubInfo.ClubId, DynamoDBService.MyUserProfile.user_id, System.DateTime.Now.ToUniversalTime().Subtract(System.DateTime.MinValue.ToUniversalTime()).TotalSeconds.ToString().Replace(".", string.Empty));
    }
   



    /// <summary>
    /// An SSL-related message clears _UseSSL and disconnects, so the next Connect takes the non-SSL
    /// branch. Every exception is forwarded and counted, whether or not it mentions SSL.
    /// </summary>
    private void ortc_OnException(System.Exception ex)
    {
        if (ex.Message.Contains("SSL"))
        {
            this._UseSSL = false;
            this._Ortc.Disconnect();
        }
        this.OnExceptionedRealtime.Invoke(ex);
        this.ConnectExceptionCount++;
    }

    private void ortc_OnUnsubscribed(string channel)
    {
        GameController.Instance.LogWarning("Unsubscribed " + channel);
        SubscribedChannels.Remove(channel);
    }

    /// <summary>
    /// Confirmation moves the channel from pending to subscribed, which allows SubscribeChannel to
    /// run for it again.
    /// </summary>
    private void ortc_OnSubscribed(string channel)
    {
        GameController.Instance.LogWarning("Subscribed " + channel);
        SubscribedChannels.Add(channel);
        if (_SubscribingChannel.Contains(channel))
        {
            _SubscribingChannel.Remove(channel);
        }
    }

    private void ortc_OnReconnected()
        {
            this.RaisePropertyChanged(() => this.IsConnected, this.PropertyChanged);
            _ReconnectTimes = 0;
        }

    private int _ReconnectTimes = 0;
        /// <summary>
        /// Only the first attempt in a run of reconnects raises IsConnected. Three attempts in a
        /// row raise it once, and the counter returns to 0 on reconnect or connect.
        /// </summary>
        private void ortc_OnReconnecting()
        {
            if (_ReconnectTimes == 0)
            {
                this.RaisePropertyChanged(() => this.IsConnected, this.PropertyChanged);
            }
            _ReconnectTimes++;
        }

    /// <summary>
    /// IsConnected is raised before the counter and the callback, so listeners see the new state
    /// first.
    /// </summary>
    private void ortc_OnDisconnected()
    {
        GameController.Instance.LogWarning("Disconnected Chat Server: " + IsConnected);
        this.RaisePropertyChanged(() => this.IsConnected, this.PropertyChanged);
        DisconnectedCount++;
        this.OnDisconnectedRealtime.Invoke();
    }

    /// <summary>
    /// Resets the reconnect counter, so a later drop raises IsConnected again on its first
    /// reconnect attempt.
    /// </summary>
    private void ortc_OnConnected()
        {
            GameController.Instance.LogWarning("Connected Chat Server: " + this.IsConnected);
            this.RaisePropertyChanged(() => this.IsConnected, this.PropertyChanged);
            ConnectedCount++;
            _ReconnectTimes = 0;
            this.OnConnectedRealtime.Invoke();
        }
	
	
}
