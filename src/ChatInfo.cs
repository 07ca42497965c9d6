/*
 * Holds one chat message (sender, channel, likes, outfit and animation details) and converts it to
 * and from a JSON string. JsonData collects the fields into a Hashtable keyed by their member
 * names, encodes it with MiniJSON and passes the text through the inherited Compress. The string
 * constructor reverses this: it parses the text as plain JSON first and parses the output of
 * Decompress only if that fails. Lists travel as comma-joined strings, and the date travels as
 * invariant-culture UTC text.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Globalization;

using SellaZo.Models;
using EvdaFen;

public class ChatInfo : LambdaJsonConverter
{
    public ChatType MessageType;
    public string Channel = string.Empty;
    public string Platform = string.Empty;
    public string Version = string.Empty;
    public string MessageId = "0";
    /// <summary>
    /// These defaults read static readonly fields declared further down, which is safe because
    /// static initializers run before any instance is built.
    /// </summary>
    public string Name = DefalutName;
    public string UserId = DefalutUserId;
    public string UserLevel = DefalutUserLevel;
    public string ProfilePic = string.Empty;
    public string Message = string.Empty;
    /// <summary>
    /// Holds the ids of the users who liked the message; IsLiked and LikeCount are both computed
    /// from this list on every read.
    /// </summary>
    public List<string>  LikeList = new List<string>();
    /// <summary>
    /// Starts true for new objects, but InsertJsonData sets it to false when the key is missing or
    /// cannot be parsed as a bool.
    /// </summary>
    public bool CanLike = true;
    public bool IsLeader = false;
    /// <summary>
    /// Stays MinValue until it is set; a failed date parse in InsertJsonData also leaves MinValue.
    /// </summary>
    public DateTime Date = DateTime.MinValue;
    public string CharacterId = "0";
    public List<string> OutfitList = new List<string>();

    public string FaceAnimationId;
    public string BodyAnimationId;
    public int ZoomLevel;
    public string OutfitBackgroundImage;
    public string BoutiqueImage;
    public string BoutiqueThumbnailImage;

    public bool IsRejectJoinClub;

    public ChatInfo()
    {
    }

    /// <summary>
    /// Two passes are needed because JsonData output is compressed. A failed first pass may already
    /// have set Message to the raw text, and the second pass can overwrite it.
    /// </summary>
    public ChatInfo(string json)
    {
        if (!InsertJsonData(json))
            InsertJsonData(Decompress(json));
    }

    public ChatInfo(Dictionary<string, string> json)
    {
        // All values are strings, so the decode step reads every field from text, exactly as it
        // does for a received message.
        InsertJsonData(MiniJSON.jsonEncode(json));
    }

    public string ClubId
    {
        get
        {
            // Returns the part after the first underscore, so "club_42_x" gives "42". A Channel
            // with no '_' (including the empty default) has only one part, so indexing [1] throws
            // IndexOutOfRangeException.
            return Channel.Split(new char[] { '_' })[1];
        }
    }

    public bool IsLiked
    {
        get
        {
            // True when the signed-in user's id from DynamoDBService.MyUserProfile appears in
            // LikeList.
            return LikeList.Contains(DynamoDBService.MyUserProfile.user_id);
        }
    }

    public int LikeCount
    {
        get
        {
            return LikeList.Count;            
        }
    }


    /// <summary>
    /// Builds a one-field-per-line dump of the message, including the computed IsLiked and
    /// LikeCount, and logs it as a single warning through GameController.
    /// </summary>
    public override void Print()
    {
        string s = string.Empty;
        s += String.Format("MessageType: {0}\n", MessageType);
        s += String.Format("Channel: {0}\n", Channel);
        s += String.Format("Platform: {0}\n", Platform);
        s += String.Format("Version: {0}\n", Version);
        s += String.Format("MessageId: {0}\n", MessageId);
        s += String.Format("Name: {0}\n", Name);
        s += String.Format("UserId: {0}\n", UserId);
        s += String.Format("UserLevel: {0}\n", UserLevel);
        s += String.Format("ProfilePic: {0}\n", ProfilePic);
        s += String.Format("Message: {0}\n", Message);
		s += String.Format("CanLike: {0}\n", CanLike);
        s += String.Format("IsLiked: {0}\n", IsLiked);
        s += String.Format("LikeCount: {0}\n", LikeCount);
        s += String.Format("IsLeader: {0}\n", IsLeader);
        s += String.Format("LikeList: {0}::{1}\n", LikeList.Count,string.Join(",", LikeList.ToArray()));
        s += String.Format("Date: {0}\n", Date);
        s += String.Format("CharacterId: {0}\n", CharacterId);
        s += String.Format("OutfitList: {0}::{1}\n", OutfitList.Count, string.Join(",", OutfitList.ToArray()));	
        s += String.Format("AnimationId: {0}\n", FaceAnimationId);
        s += String.Format("AnimationId: {0}\n", BodyAnimationId);
        s += String.Format("ZoomLevel: {0}\n", ZoomLevel);
        s += String.Format("OutfitBackgroundImage: {0}\n", OutfitBackgroundImage);
        s += String.Format("BoutiqueImage: {0}\n", BoutiqueImage);
        s += String.Format("BoutiqueThumbnailImage: {0}\n", BoutiqueThumbnailImage);
        s += String.Format("IsRejectJoinClub: {0}\n", IsRejectJoinClub);
        GameController.Instance.LogWarning(s);
    }

    public static readonly string DefalutName = "Player000";
    public static readonly string DefalutUserId = "0";
    public static readonly string DefalutUserLevel = "0";
    
    /// <summary>
    /// this should be compressed
    /// </summary>
    /// <value>The json data.</value>
    public override string JsonData
    {
        get
        {
            Hashtable json = new Hashtable();
            
            try
            {
                // GetMemberName turns each lambda into the member's name, so the keys written here
                // match the keys read in InsertJsonData.
                json.Add(this.GetMemberName(() => MessageType), MessageType.ToString());
                json.Add(this.GetMemberName(() => Name), Name);
                // Platform and Version come from the running build, not from the fields, so every
                // serialized message carries the sender's current platform and app version.
                json.Add(this.GetMemberName(() => Platform), EvdaFen.BuildPlatform.GetCurrentPlatform(true).ToString());
                json.Add(this.GetMemberName(() => Version), EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion);
                json.Add(this.GetMemberName(() => UserId), UserId);
                json.Add(this.GetMemberName(() => UserLevel), UserLevel);
                json.Add(this.GetMemberName(() => Channel), Channel);
                json.Add(this.GetMemberName(() => Message), Message);
                json.Add(this.GetMemberName(() => ProfilePic), ProfilePic);
                json.Add(this.GetMemberName(() => IsLeader), IsLeader);
                json.Add(this.GetMemberName(() => CanLike), CanLike);
                json.Add(this.GetMemberName(() => MessageId), MessageId);
                // Lists are joined with commas; an empty list becomes an empty string, which
                // InsertJsonData reads back as an empty list.
                json.Add(this.GetMemberName(() => LikeList), string.Join(",",LikeList.ToArray()));
                json.Add(this.GetMemberName(() => OutfitList), string.Join(",", OutfitList.ToArray()));
                json.Add(this.GetMemberName(() => CharacterId), CharacterId);
                json.Add(this.GetMemberName(() => FaceAnimationId), FaceAnimationId);
                json.Add(this.GetMemberName(() => BodyAnimationId), BodyAnimationId);
                json.Add(this.GetMemberName(() => ZoomLevel), ZoomLevel);
                json.Add(this.GetMemberName(() => OutfitBackgroundImage), OutfitBackgroundImage);
                json.Add(this.GetMemberName(() => BoutiqueImage), BoutiqueImage);
                json.Add(this.GetMemberName(() => BoutiqueThumbnailImage), BoutiqueThumbnailImage);
                json.Add(this.GetMemberName(() => IsRejectJoinClub), IsRejectJoinClub);
            
                // Written in UTC with the invariant culture's default format, matching the
                // invariant culture used when reading.
                json.Add(this.GetMemberName(() => Date), Date.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
            
            }
            catch (Exception e)
            {
                // Hashtable.Add throws on a duplicate key. Any exception is logged here, and the
                // entries added before it are still encoded and returned.
                Debug.LogError(e);
            }
            
            return Compress(MiniJSON.jsonEncode(json));
        }
        // Assignments to JsonData are ignored; use InsertJsonData or a constructor to load data.
        protected set
        {
        }
    }


    public override bool InsertJsonData(string jsonStr)
    {
        // Returns false with no field changed when the text does not decode at all.
        var decodedJson = MiniJSON.jsonDecode(jsonStr);
        if (decodedJson != null)
        {
            Hashtable json = decodedJson as Hashtable;
            
            // If the text decodes to something that is not a Hashtable, or to an empty one, the
            // raw text is kept as the Message and false is returned. This lets the string
            // constructor retry on decompressed text.
            if (json == null || json.Count == 0)
            {
                Message = jsonStr;
                return false;
            }
            
            try
            {
                // Runs first and throws if the MessageType key is missing or names no ChatType
                // value. The catch then returns false before any later field is assigned.
                MessageType = (ChatType)System.Enum.Parse(typeof(ChatType), json[this.GetMemberName(() => MessageType)].ToString());
                Platform = GetHashData(json, this.GetMemberName(() => Platform));
                Version = GetHashData(json, this.GetMemberName(() => Version));
                Name = GetHashData(json, this.GetMemberName(() => Name));

                UserId = GetHashData(json, this.GetMemberName(() => UserId));
                UserLevel = GetHashData(json, this.GetMemberName(() => UserLevel));
				
                Channel = GetHashData(json, this.GetMemberName(() => Channel));

                Message = GetHashData(json, this.GetMemberName(() => Message));
                ProfilePic = GetHashData(json, this.GetMemberName(() => ProfilePic));
                MessageId = GetHashData(json, this.GetMemberName(() => MessageId));
                // Every "none" substring is removed before splitting on commas with empty entries
                // dropped, so "none" gives an empty list and "a,b" gives [a, b].
                LikeList = GetHashData(json, this.GetMemberName(() => LikeList)).Replace("none", string.Empty).Split(new Char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                OutfitList = GetHashData(json, this.GetMemberName(() => OutfitList)).Replace("none", string.Empty).Split(new Char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                CharacterId = GetHashData(json, this.GetMemberName(() => CharacterId));
                FaceAnimationId = GetHashData(json, this.GetMemberName(() => FaceAnimationId));
                BodyAnimationId = GetHashData(json, this.GetMemberName(() => BodyAnimationId));
                ZoomLevel = 0;
                // If the value does not parse, TryParse leaves ZoomLevel at 0.
                int.TryParse(GetHashData(json, this.GetMemberName(() => ZoomLevel)), out ZoomLevel);
                OutfitBackgroundImage = GetHashData(json, this.GetMemberName(() => OutfitBackgroundImage));
                BoutiqueImage = GetHashData(json, this.GetMemberName(() => BoutiqueImage));
                BoutiqueThumbnailImage = GetHashData(json, this.GetMemberName(() => BoutiqueThumbnailImage));
            
            
                // Text with no offset is read as UTC and the result is kept in UTC. If parsing
                // fails, Date becomes DateTime.MinValue.
                DateTime.TryParse(GetHashData(json, this.GetMemberName(() => Date)), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out Date);
                bool isLeader = false;
                // bool.TryParse ignores case ("True" and "true" both work); a missing or
                // unparseable value leaves false.
                bool.TryParse(GetHashData(json, this.GetMemberName(() => IsLeader)), out isLeader);
                IsLeader = isLeader;
                
                bool canLike = false;
                bool.TryParse(GetHashData(json, this.GetMemberName(() => CanLike)), out canLike);
                CanLike = canLike;
                
                bool isRejectJoinClub = false;
                bool.TryParse(GetHashData(json, this.GetMemberName(() => IsRejectJoinClub)), out isRejectJoinClub);
                IsRejectJoinClub = isRejectJoinClub;
                // Message is percent-decoded after all fields are set, so "hi%20there" becomes "hi
                // there". No other field is unescaped.
                UnescapeDataString();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
        else
            return false;
    }

    /// <summary>
    /// Decodes %XX escapes in Message only and returns this object so calls can be chained.
    /// </summary>
    public ChatInfo UnescapeDataString()
    {
        Message = Uri.UnescapeDataString(Message);
        return this;
    }
}
