/*
 * Holds a player's profile and fills it from a JSON object through InsertJsonData. Both the string
 * and the dictionary constructors lead there. Each field is read from the key produced by
 * GetMemberName for that field, comma lists are split, and "none" placeholders are cleared.
 * JsonData does not serialize: it logs an error and returns an empty object. IsLeader, HasClub and
 * OnlineStatus are worked out from the fields on each read. UserId is separate from user_id and is
 * persisted through UserConfigService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using EvdaFen;
using System.Linq.Expressions;
using System.Globalization;

public class UserProfile : LambdaJsonConverter {
    public string user_id = "UserId";
    public string user_display_name = "UserDisplayName";
    public string old_device_unique_id = string.Empty;
    public string user_level = "1";
    public string status_message = "StatusMessage";
    public string contact_info = string.Empty;
    public string profile_picture_url = "http://icons.iconarchive.com/icons/yellowicon/game-stars/256/Mario-icon.png";
    public string club_id = string.Empty;
    public List<string> wearing_list = new List<string>();
    public List<string> wearing_assetid_list = new List<string>();
    public string club_position = " ";
    public string club_title = " ";
    public List<string> request_club_ids = new List<string>();
    public string face_animation_asset_path = "0";
    public string body_animation_asset_path = "0";
    public string platform = BuildPlatform.GetCurrentPlatform(true).ToString();
    public string gameVersion = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
    public string device_unique_id = string.Empty;
    public string first_install_date = string.Empty;
    public string best_sales_record = string.Empty;
    public string challenges_score = string.Empty;
    public string best_fashion_ranking = string.Empty;
    public string best_boutique_ranking = string.Empty;
    public string best_makeup_ranking = string.Empty;
    public string staff_owned = string.Empty;
    public string vip_level = "0";
    public string vip_point = "0";
    /// <summary>
    /// MinValue makes OnlineStatus report Idle until a real login time is loaded.
    /// </summary>
    public DateTime last_login_time = DateTime.MinValue;
    public string facebook_id = " ";
    /// <summary>
    /// Cache behind UserId. Clone does not copy it, but the getter reloads it from config whenever
    /// the key exists.
    /// </summary>
    string _userid = string.Empty;

    public UserProfile() {
    }

    public UserProfile(string json)
    {
        InsertJsonData(json);
    }

    /// <summary>
    /// Encodes the dictionary to JSON first, so both constructors parse the data in exactly the
    /// same way.
    /// </summary>
    public UserProfile(Dictionary<string, string> json)
    {
        InsertJsonData(MiniJSON.jsonEncode(json));
    }

    /// <summary>
    /// club_position must not be null here. The lower-cased compare makes "Leader" and "LEADER"
    /// both count.
    /// </summary>
    public bool IsLeader {
        get {
            return this.club_position.ToLower().Equals("leader");
        }
    }

    /// <summary>
    /// Removes every "none" substring before the emptiness test. For example, "none" becomes "" and
    /// gives false, and "c12" gives true.
    /// </summary>
    public bool HasClub {
        get { return !string.IsNullOrEmpty(this.club_id.Replace("none", string.Empty)); }
    }

    /// <summary>
    /// Takes whole days between last_login_time and the current unbiased time in UTC, as an
    /// absolute value, so last_login_time is treated as UTC. For example, a login 14 days and 23
    /// hours ago has Days = -14, which gives 14 and so Active. At 15 days the result is Idle.
    /// </summary>
    public string OnlineStatus {
        get {
            return UnityEngine.Mathf.Abs(this.last_login_time.Subtract(UnbiasedTime.Instance.Now(true).ToUniversalTime()).Days) <= 14 ? "[009245]Active[-]" : "Idle";
        }
    }

    /// <summary>
    /// Gets or sets the user identifier.
    /// Store User ID in User config service 
    /// </summary>
    /// <value>The user identifier.</value>
    public string UserId
    {
        // A stored config value replaces the cached one. Without the key, the last set value is
        // returned, or empty.
        get
        {
            if (UserConfigService.Instance.HasKey(UserConfigKey.userId)) {
                this._userid = UserConfigService.Instance.GetString(UserConfigKey.userId);
            }
            return this._userid;
        }
        set
        {
            this._userid = value;
            UserConfigService.Instance.SetString(UserConfigKey.userId, value);
        }
    }

    /// <summary>
    /// Builds one multi-line text of the fields and logs it as a warning. Lists are shown as
    /// count::comma-joined items.
    /// </summary>
    public override void Print()
    {
        string infoText = string.Empty;
        infoText += string.Format("UserId: {0}\n", this.user_id);
        infoText += string.Format("UserName: {0}\n", this.user_display_name);
        infoText += string.Format("oldDeviceId : {0}\n", this.old_device_unique_id);
        infoText += string.Format("UserLevel: {0}\n", this.user_level);
        infoText += string.Format("StatusMessage: {0}\n", this.status_message);
        infoText += string.Format("OnlineStatus: {0}\n", this.OnlineStatus);
        infoText += string.Format("ContactInfo: {0}\n", this.contact_info);
        infoText += string.Format("ProfilePictureUrl: {0}\n", this.profile_picture_url);
        infoText += string.Format("ClubId: {0}\n", this.club_id);
        infoText += string.Format("WearingList: {0}::{1}\n", this.wearing_list.Count, string.Join(",", this.wearing_list.ToArray()));
        infoText += string.Format("ClubPosition: {0}\n", this.club_position);
        infoText += string.Format("ClubTitle: {0}\n", this.club_title);
        infoText += string.Format("RequestingClubIds: {0}::{1}\n", this.request_club_ids.Count, string.Join(",", this.request_club_ids.ToArray()));
        infoText += string.Format("IsLeader: {0}\n", this.IsLeader);
        infoText += string.Format("HasClub: {0}\n", this.HasClub);
        infoText += string.Format("LastLogIn: {0}\n", this.last_login_time);
        infoText += string.Format("FaceAnimationId: {0}\n", this.face_animation_asset_path);
        infoText += string.Format("BodyAnimationId: {0}\n", this.body_animation_asset_path);
        infoText += string.Format("Platform:{0}\n", this.platform);
        infoText += string.Format("GameVersion:{0}\n", this.gameVersion);
        infoText += string.Format("device_unique_id:{0}\n", this.device_unique_id);
        infoText += string.Format("first_install_date:{0}\n", this.first_install_date);
        infoText += string.Format("best_sales_record:{0}\n", this.best_sales_record);
        infoText += string.Format("best_fashion_ranking:{0}\n", this.best_fashion_ranking);
        infoText += string.Format("best_boutique_ranking:{0}\n", this.best_boutique_ranking);
        infoText += string.Format("best_makeup_ranking:{0}\n", this.best_makeup_ranking);
        infoText += string.Format("challenges_score:{0}\n", this.challenges_score);
        infoText += string.Format("staff_owned:{0}\n", this.staff_owned);
        infoText += string.Format("VIP_LEVEL:{0}\n", this.vip_level);
        infoText += string.Format("VIP_POINT:{0}\n", this.vip_point);
        GameController.Instance.LogWarning(infoText);
    }

    #region Json

    /// <summary>
    /// The clone shares user_id with the source but not the private _userid cache. UserId still
    /// gives both the same value when the config key exists.
    /// </summary>
    public UserProfile Clone()
    {
        // This is a shallow copy. The three lists are shared with the source, so editing a list on
        // the clone also changes the original. last_login_time is copied, so a clone keeps the
        // source's online status.
        UserProfile profile = new UserProfile {
            user_id = this.user_id,
            user_display_name = this.user_display_name,
            old_device_unique_id = this.old_device_unique_id,
            user_level = this.user_level,
            status_message = this.status_message,
            contact_info = this.contact_info,
            profile_picture_url = this.profile_picture_url,
            club_title = this.club_title,
            club_position = this.club_position,
            club_id = this.club_id,
            wearing_list = this.wearing_list,
            request_club_ids = this.request_club_ids,
            face_animation_asset_path = this.face_animation_asset_path,
            body_animation_asset_path = this.body_animation_asset_path,
            gameVersion = this.gameVersion,
            platform = this.platform,
            wearing_assetid_list = this.wearing_assetid_list,
            facebook_id = this.facebook_id,
            device_unique_id = this.device_unique_id,
            first_install_date = this.first_install_date,
            best_sales_record = this.best_sales_record,
            best_fashion_ranking = this.best_fashion_ranking,
            best_boutique_ranking = this.best_boutique_ranking,
            best_makeup_ranking = this.best_makeup_ranking,
            challenges_score = this.challenges_score,
            staff_owned = this.staff_owned,
            vip_level = this.vip_level,
            vip_point = this.vip_point,
            last_login_time = this.last_login_time
        };
        return profile;
    }

    #region LambdaJsonConverter override methods

    /// <summary>
    /// Any caller that expects a serialized profile gets an empty JSON object. Writes are ignored.
    /// </summary>
    public override string JsonData {
        get {
            GameController.Instance.LogError("NOT USING USERPROFILE JSON");
            Hashtable hash = new Hashtable();
            return MiniJSON.jsonEncode(hash);
        }
        protected set { }
    }

    /// <summary>
    /// Returns false if decoding gives null or an empty object. Otherwise it overwrites all the
    /// fields it reads and returns true. The cast assumes the top-level JSON value is an object.
    /// </summary>
    public override bool InsertJsonData(string jsonStr)
    {
        object jsonObj = MiniJSON.jsonDecode(jsonStr);
        if (jsonObj != null)
        {
            Hashtable hashData = (Hashtable)jsonObj;
            if (hashData.Count == 0) {
                return false;
            }
            // Each key comes from the field's own lambda, so renaming a field changes which JSON
            // key is read.
            this.user_id = GetHashData(hashData, GetMemberName(() => this.user_id));
            user_display_name = GetHashData(hashData, GetMemberName(() => this.user_display_name));
            old_device_unique_id = GetHashData(hashData, GetMemberName(() => this.old_device_unique_id));
            user_level = GetHashData(hashData, GetMemberName(() => this.user_level));
            status_message = GetHashData(hashData, GetMemberName(() => this.status_message));
            facebook_id = GetHashData(hashData, GetMemberName(() => this.facebook_id));

            contact_info = GetHashData(hashData, GetMemberName(() => this.contact_info));
            profile_picture_url = GetHashData(hashData, GetMemberName(() => this.profile_picture_url));
            club_title = GetHashData(hashData, GetMemberName(() => this.club_title));
            club_position = GetHashData(hashData, GetMemberName(() => this.club_position));
            // Drops "none", then splits on commas and discards empty entries. For example,
            // "a,none,b" becomes "a,,b", which gives [a, b], and "none" alone gives an empty list.
            request_club_ids = GetHashData(hashData, GetMemberName(() => this.request_club_ids)).Replace("none", string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
            wearing_list = GetHashData(hashData, GetMemberName(() => this.wearing_list)).Replace("none", string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
            club_id = GetHashData(hashData, GetMemberName(() => this.club_id));
            face_animation_asset_path = GetHashData(hashData, GetMemberName(() => this.face_animation_asset_path));
            body_animation_asset_path = GetHashData(hashData, GetMemberName(() => this.body_animation_asset_path));
            // Parsed exactly with TimeFormat in the invariant culture. A value in another format
            // throws here, after the fields above have already been overwritten.
            last_login_time = DateTime.ParseExact(GetHashData(hashData, GetMemberName(() => this.last_login_time)), TimeFormat, CultureInfo.InvariantCulture);
            gameVersion = GetHashData(hashData, GetMemberName(() => this.gameVersion));
            device_unique_id = GetHashData(hashData, GetMemberName(() => this.device_unique_id));
            platform = GetHashData(hashData, GetMemberName(() => this.platform));
            wearing_assetid_list = GetHashData(hashData, GetMemberName(() => this.wearing_assetid_list)).Replace("none", string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
            first_install_date = GetHashData(hashData, GetMemberName(() => this.first_install_date));
            best_sales_record = GetHashData(hashData, GetMemberName(() => this.best_sales_record));
            best_fashion_ranking = GetHashData(hashData, GetMemberName(() => this.best_fashion_ranking));
            best_boutique_ranking = GetHashData(hashData, GetMemberName(() => this.best_boutique_ranking));
            best_makeup_ranking = GetHashData(hashData, GetMemberName(() => this.best_makeup_ranking));
            challenges_score = GetHashData(hashData, GetMemberName(() => this.challenges_score));
            staff_owned = GetHashData(hashData, GetMemberName(() => this.staff_owned));
            vip_level = GetHashData(hashData, GetMemberName(() => this.vip_level));
            vip_point = GetHashData(hashData, GetMemberName(() => this.vip_point));

            // An empty or missing VIP value falls back to the constructor default of "0".
            if (string.IsNullOrEmpty(this.vip_level)) {
                this.vip_level = "0";
            }

            if (string.IsNullOrEmpty(this.vip_point)) {
                this.vip_point = "0";
            }

            // "none" is the server's placeholder for an unset text and is shown as empty.
            if (this.status_message.Equals("none")) {
                this.status_message = string.Empty;
            }

            if (this.contact_info.Equals("none")) {
                this.contact_info = string.Empty;
            }

            this.status_message = !this.status_message.Equals("none") ? this.status_message : string.Empty;
            this.contact_info = !this.contact_info.Equals("none") ? this.contact_info : string.Empty;
            // club_title also loses its placeholder. club_position and club_id keep "none", and
            // HasClub allows for that in club_id.
            this.club_title = !this.club_title.Equals("none") ? this.club_title : string.Empty;
            return true;
        }
        return false;
    }

    #endregion

    #endregion
}
