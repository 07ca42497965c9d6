/*
 * Wraps a set of social and club actions (user profiles, clubs, join requests, chat history,
 * server time) as typed calls on a DataModel base. The constructor registers every action name
 * with its parameter names in one delimited string. Each action then has two overloads. A
 * convenience overload copies its arguments into a fresh DataModel.Conditions, using keys that
 * match the registered names. A Conditions overload hands the action name, handler and conditions
 * to the inherited GetModelRequest and returns the DataModelRequest it produces. The _1 actions
 * carry a single "parms" value instead of separate fields, and the class declares no fields of its
 * own.
 */
using EvdaFen.Net.Datamodel;

namespace EvdaFen.WebService.Social
{
    /// <summary>
    /// This file is auto generated.
    /// Don't update it by hand, autogen will lost when construct update. 
    /// </summary>
	public class SocialWebService : EvdaFen.Net.Datamodel.DataModel
    {	
		/// <summary>
		/// The third base argument is a list of entries joined by ";", each written as
		/// actionName:param1,param2,... with no separator after the last entry. For each action,
		/// the parameter names listed here match the keys its convenience overload adds, in the
		/// same order. Adding, renaming or reordering a parameter therefore means editing both this
		/// entry and the method below. actionGetServerTime registers an empty list after its colon,
		/// and every _1 entry registers the single name parms.
		/// </summary>
		public SocialWebService()
			: base("Social_Social", 
		string.Empty,
		"actionGetUserProfile:gameName,userId,deviceUniqueId,facebookId,updateTime,platform,gameVersion" + ";" +
		"actionGetUserProfilesByUserId:gameName,userIds,platform,gameVersion,updateTime" + ";" +
		"actionUpdateUserProfile:gameName,userId,userName,userLevel,statusMessage,contactInfo,profilePictureUrl,clubId,clubPosition,clubTitle,wearingList,faceAnimationAssetPath,bodyAnimationAssetPath,platform,gameVersion" + ";" +
		"actionCreateClub:gameName,userId,clubName,platform,gameVersion" + ";" +
		"actionGetClubMemberList:gameName,clubId,platform,gameVersion" + ";" +
		"actionGetClubPendingUserList:gameName,clubId,platform,gameVersion" + ";" +
		"actionGetClubInfo:gameName,clubId,platform,gameVersion" + ";" +
		"actionUpdateClubInfo:gameName,clubId,clubName,clubDescription,clubPoint,platform,gameVersion" + ";" +
		"actionRequestJoinClub:gameName,userId,clubId,platform,gameVersion" + ";" +
		"actionRejectJoinClub:gameName,userId,clubId,platform,gameVersion" + ";" +
		"actionJoinClub:gameName,userId,clubId,position,platform,gameVersion" + ";" +
		"actionLeaveClub:gameName,userId,clubId,clubPosition,isKicked,platform,gameVersion" + ";" +
		"actionSearchClub:gameName,clubName,limit,lastEvaluatedKey,platform,gameVersion" + ";" +
		"actionChangeClubPosition:gameName,leaderUserId,memberUserId,leaderClubPosition,memberClubPosition,platform,gameVersion" + ";" +
		"actionTest:str" + ";" +
		"actionGetClubList:gameName,limit,platform,version" + ";" +
		"actionGetChatRoomHistory:gameName,clubId,platform,gameVersion" + ";" +
		"actionGetServerTime:" + ";" +
		"actionGetUserProfile_1:parms" + ";" +
		"actionUpdateUserProfile_1:parms" + ";" +
		"actionCreateClub_1:parms" + ";" +
		"actionGetClubMemberList_1:parms" + ";" +
		"actionGetClubPendingUserList_1:parms" + ";" +
		"actionGetClubInfo_1:parms" + ";" +
		"actionUpdateClubInfo_1:parms" + ";" +
		"actionRequestJoinClub_1:parms" + ";" +
		"actionRejectJoinClub_1:parms" + ";" +
		"actionJoinClub_1:parms" + ";" +
		"actionLeaveClub_1:parms" + ";" +
		"actionSearchClub_1:parms" + ";" +
		"actionChangeClubPosition_1:parms" + ";" +
		"actionGetClubList_1:parms" + ";" +
		"actionGetChatRoomHistory_1:parms"){ }
		/// <summary>
		/// Builds a profile lookup from individual fields. Every string parameter defaults to the
		/// empty string, so all seven keys are added even when the caller supplies only some. For
		/// example, ActionGetUserProfile(gameName: "g", userId: "42") still adds deviceUniqueId,
		/// facebookId, updateTime, platform and gameVersion as "". How empty values are treated is
		/// left to Conditions and the base class. The handler defaults to null and is passed
		/// through unchanged.
		/// </summary>
		public DataModelRequest ActionGetUserProfile(string gameName = "", string userId = "", string deviceUniqueId = "", string facebookId = "", string updateTime = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			// Keys follow the order of the actionGetUserProfile entry: gameName, userId,
			// deviceUniqueId, facebookId, updateTime, platform, gameVersion.
			conditions.Add("gameName", gameName);conditions.Add("userId", userId);conditions.Add("deviceUniqueId", deviceUniqueId);conditions.Add("facebookId", facebookId);conditions.Add("updateTime", updateTime);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            // Binds to the Conditions overload below, because the second argument is a
            // JsonResponseHandler and the string overload cannot take one in that position.
            return ActionGetUserProfile(conditions, jsonResponseHandler);
        }
		
		/// <summary>
		/// Lets a caller pass a prebuilt Conditions, for example to send only some keys or to add
		/// extra ones. The convenience overload above also ends up here, so both routes reach
		/// GetModelRequest the same way.
		/// </summary>
		public DataModelRequest ActionGetUserProfile(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            // The action name passed is the camelCase form registered in the constructor, and
            // whatever DataModelRequest the base builds goes straight back to the caller.
            return GetModelRequest("actionGetUserProfile", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// userIds is a single string rather than a collection, so several ids must already be
		/// combined into one value by the caller. Here updateTime comes last, after gameVersion,
		/// which matches this action's constructor entry rather than the order used by
		/// ActionGetUserProfile.
		/// </summary>
		public DataModelRequest ActionGetUserProfilesByUserId(string gameName = "", string userIds = "", string platform = "", string gameVersion = "", string updateTime = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("userIds", userIds);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);conditions.Add("updateTime", updateTime);

            // Same overload binding as ActionGetUserProfile: the JsonResponseHandler in second
            // place rules out the string overload.
            return ActionGetUserProfilesByUserId(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetUserProfilesByUserId(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetUserProfilesByUserId", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// The widest action, with fifteen string fields that all default to "". A call that sets
		/// only statusMessage still adds empty values for userName, clubId, wearingList and the
		/// rest. A caller who wants to send only some keys can build a Conditions by hand and use
		/// the second overload instead.
		/// </summary>
		public DataModelRequest ActionUpdateUserProfile(string gameName = "", string userId = "", string userName = "", string userLevel = "", string statusMessage = "", string contactInfo = "", string profilePictureUrl = "", string clubId = "", string clubPosition = "", string clubTitle = "", string wearingList = "", string faceAnimationAssetPath = "", string bodyAnimationAssetPath = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			// Key order follows the actionUpdateUserProfile entry exactly, so a field added to one
			// must be added at the same place in the other.
			conditions.Add("gameName", gameName);conditions.Add("userId", userId);conditions.Add("userName", userName);conditions.Add("userLevel", userLevel);conditions.Add("statusMessage", statusMessage);conditions.Add("contactInfo", contactInfo);conditions.Add("profilePictureUrl", profilePictureUrl);conditions.Add("clubId", clubId);conditions.Add("clubPosition", clubPosition);conditions.Add("clubTitle", clubTitle);conditions.Add("wearingList", wearingList);conditions.Add("faceAnimationAssetPath", faceAnimationAssetPath);conditions.Add("bodyAnimationAssetPath", bodyAnimationAssetPath);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionUpdateUserProfile(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionUpdateUserProfile(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionUpdateUserProfile", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// No clubId is sent when creating a club; the request carries userId and clubName together
		/// with gameName, platform and gameVersion.
		/// </summary>
		public DataModelRequest ActionCreateClub(string gameName = "", string userId = "", string clubName = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("userId", userId);conditions.Add("clubName", clubName);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionCreateClub(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionCreateClub(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionCreateClub", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// ActionGetClubMemberList, ActionGetClubPendingUserList, ActionGetClubInfo and
		/// ActionGetChatRoomHistory all add the same four keys (gameName, clubId, platform,
		/// gameVersion). They differ only in the action name they pass on.
		/// </summary>
		public DataModelRequest ActionGetClubMemberList(string gameName = "", string clubId = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("clubId", clubId);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionGetClubMemberList(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetClubMemberList(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetClubMemberList", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Identical keys to the member list, so the action name "actionGetClubPendingUserList" is
		/// the only thing separating the two requests.
		/// </summary>
		public DataModelRequest ActionGetClubPendingUserList(string gameName = "", string clubId = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("clubId", clubId);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionGetClubPendingUserList(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetClubPendingUserList(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetClubPendingUserList", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// With every parameter defaulted, ActionGetClubInfo() still adds all four keys, each as
		/// "".
		/// </summary>
		public DataModelRequest ActionGetClubInfo(string gameName = "", string clubId = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("clubId", clubId);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionGetClubInfo(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetClubInfo(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetClubInfo", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// clubPoint is taken as a string like the other fields, so a numeric value must be
		/// converted by the caller, for example "120" rather than 120. clubName and clubDescription
		/// are added even when left at "".
		/// </summary>
		public DataModelRequest ActionUpdateClubInfo(string gameName = "", string clubId = "", string clubName = "", string clubDescription = "", string clubPoint = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("clubId", clubId);conditions.Add("clubName", clubName);conditions.Add("clubDescription", clubDescription);conditions.Add("clubPoint", clubPoint);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionUpdateClubInfo(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionUpdateClubInfo(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionUpdateClubInfo", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// ActionRequestJoinClub and ActionRejectJoinClub add identical keys (gameName, userId,
		/// clubId, platform, gameVersion), so which operation is meant is carried only by the
		/// action name.
		/// </summary>
		public DataModelRequest ActionRequestJoinClub(string gameName = "", string userId = "", string clubId = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("userId", userId);conditions.Add("clubId", clubId);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionRequestJoinClub(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionRequestJoinClub(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionRequestJoinClub", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Same five keys as ActionRequestJoinClub. Only the name "actionRejectJoinClub" passed
		/// below tells the two apart.
		/// </summary>
		public DataModelRequest ActionRejectJoinClub(string gameName = "", string userId = "", string clubId = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("userId", userId);conditions.Add("clubId", clubId);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionRejectJoinClub(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionRejectJoinClub(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionRejectJoinClub", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// The only string parameter in this class with a non-empty default: position is "member"
		/// unless the caller passes something else. For example, ActionJoinClub("g", "42", "7")
		/// adds position "member". The key is "position" here, whereas the leave and profile
		/// actions use "clubPosition".
		/// </summary>
		public DataModelRequest ActionJoinClub(string gameName = "", string userId = "", string clubId = "", string position = "member", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			// position is added between clubId and platform, matching its place in the
			// actionJoinClub entry.
			conditions.Add("gameName", gameName);conditions.Add("userId", userId);conditions.Add("clubId", clubId);conditions.Add("position", position);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionJoinClub(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionJoinClub(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionJoinClub", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// isKicked is a bool and is added as a bool, not converted to text. It defaults to false,
		/// so it is sent as false unless the caller passes true.
		/// </summary>
		public DataModelRequest ActionLeaveClub(string gameName = "", string userId = "", string clubId = "", string clubPosition = "", bool isKicked = false, string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			// isKicked sits between clubPosition and platform, as in the actionLeaveClub entry.
			conditions.Add("gameName", gameName);conditions.Add("userId", userId);conditions.Add("clubId", clubId);conditions.Add("clubPosition", clubPosition);conditions.Add("isKicked", isKicked);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionLeaveClub(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionLeaveClub(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionLeaveClub", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// limit is an int defaulting to 0, and lastEvaluatedKey defaults to "". Both are always
		/// added, so ActionSearchClub("g", "abc") sends limit 0 and an empty lastEvaluatedKey.
		/// </summary>
		public DataModelRequest ActionSearchClub(string gameName = "", string clubName = "", int limit = 0, string lastEvaluatedKey = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			// limit is added as an int, like isKicked in ActionLeaveClub; every other key here
			// holds a string.
			conditions.Add("gameName", gameName);conditions.Add("clubName", clubName);conditions.Add("limit", limit);conditions.Add("lastEvaluatedKey", lastEvaluatedKey);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionSearchClub(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionSearchClub(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionSearchClub", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Takes two users and two positions in one call. leaderUserId pairs with
		/// leaderClubPosition, and memberUserId with memberClubPosition. The keys appear in the
		/// same order in both the constructor entry and the Adds below.
		/// </summary>
		public DataModelRequest ActionChangeClubPosition(string gameName = "", string leaderUserId = "", string memberUserId = "", string leaderClubPosition = "", string memberClubPosition = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("leaderUserId", leaderUserId);conditions.Add("memberUserId", memberUserId);conditions.Add("leaderClubPosition", leaderClubPosition);conditions.Add("memberClubPosition", memberClubPosition);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionChangeClubPosition(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionChangeClubPosition(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionChangeClubPosition", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// str is typed object and defaults to null, so ActionTest() adds the key "str" with a null
		/// value. The Conditions overload needs two arguments, so a one-argument call such as
		/// ActionTest(someConditions) binds here and nests that Conditions under "str". Only a
		/// two-argument call with a Conditions first reaches the overload below, because Conditions
		/// converts to itself better than to object.
		/// </summary>
		public DataModelRequest ActionTest(object str = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("str", str);

            return ActionTest(conditions, jsonResponseHandler);
        }
		
		/// <summary>
		/// Reached from the overload above with a Conditions holding only "str", or directly with
		/// any Conditions the caller builds.
		/// </summary>
		public DataModelRequest ActionTest(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionTest", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Uses the key "version" rather than "gameVersion", matching the actionGetClubList entry.
		/// limit defaults to 10 here, unlike the 0 default of ActionSearchClub, so
		/// ActionGetClubList("g") sends limit 10.
		/// </summary>
		public DataModelRequest ActionGetClubList(string gameName = "", int limit = 10, string platform = "", string version = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			// limit is added as an int, so the Conditions receives a number rather than the text
			// "10".
			conditions.Add("gameName", gameName);conditions.Add("limit", limit);conditions.Add("platform", platform);conditions.Add("version", version);

            return ActionGetClubList(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetClubList(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetClubList", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Uses the same four keys as the club info and member list actions; only the action name
		/// "actionGetChatRoomHistory" differs.
		/// </summary>
		public DataModelRequest ActionGetChatRoomHistory(string gameName = "", string clubId = "", string platform = "", string gameVersion = "", JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("gameName", gameName);conditions.Add("clubId", clubId);conditions.Add("platform", platform);conditions.Add("gameVersion", gameVersion);

            return ActionGetChatRoomHistory(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetChatRoomHistory(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetChatRoomHistory", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Takes only the handler: nothing is added to the conditions, which matches the empty
		/// parameter list after "actionGetServerTime:" in the constructor.
		/// </summary>
		public DataModelRequest ActionGetServerTime(JsonResponseHandler jsonResponseHandler = null)
        {
			// An empty Conditions is still created and passed on, so this call goes through the
			// same GetModelRequest path as the actions that carry keys.
			var conditions = new DataModel.Conditions();

            return ActionGetServerTime(conditions, jsonResponseHandler);
        }
		
		/// <summary>
		/// Callers may still pass their own Conditions here, even though the registered entry for
		/// this action lists no parameters.
		/// </summary>
		public DataModelRequest ActionGetServerTime(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetServerTime", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Each _1 action wraps one caller-supplied object under the key "parms" instead of
		/// splitting it into fields, so the shape of that object is up to the caller. The overload
		/// rule from ActionTest applies: ActionGetUserProfile_1(conds) with one argument nests
		/// conds under "parms", while ActionGetUserProfile_1(conds, handler) sends conds itself.
		/// There is no _1 form of actionGetUserProfilesByUserId, actionTest or actionGetServerTime.
		/// </summary>
		public DataModelRequest ActionGetUserProfile_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			// When parms is omitted, the key is still added with a null value.
			conditions.Add("parms", parms);

            return ActionGetUserProfile_1(conditions, jsonResponseHandler);
        }
		
		/// <summary>
		/// The _1 suffix appears in the action name here exactly as in the constructor entry.
		/// </summary>
		public DataModelRequest ActionGetUserProfile_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetUserProfile_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// No field-level defaults apply here. Unlike ActionUpdateUserProfile, nothing is added for
		/// fields the caller leaves out of parms.
		/// </summary>
		public DataModelRequest ActionUpdateUserProfile_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionUpdateUserProfile_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionUpdateUserProfile_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionUpdateUserProfile_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Only "parms" is added; the userId and clubName keys of ActionCreateClub appear only if
		/// parms itself carries them.
		/// </summary>
		public DataModelRequest ActionCreateClub_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionCreateClub_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionCreateClub_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionCreateClub_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Same single-key pattern as the other _1 actions; the clubId of ActionGetClubMemberList
		/// is not a separate parameter here.
		/// </summary>
		public DataModelRequest ActionGetClubMemberList_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionGetClubMemberList_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetClubMemberList_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetClubMemberList_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Wraps parms for "actionGetClubPendingUserList_1", the counterpart of the four-key
		/// pending-user request.
		/// </summary>
		public DataModelRequest ActionGetClubPendingUserList_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionGetClubPendingUserList_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetClubPendingUserList_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetClubPendingUserList_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Sends "parms" alone; no separate platform or gameVersion keys are added.
		/// </summary>
		public DataModelRequest ActionGetClubInfo_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionGetClubInfo_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetClubInfo_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetClubInfo_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Unlike ActionUpdateClubInfo, clubPoint gets no string conversion here; whatever object
		/// parms holds is added as is.
		/// </summary>
		public DataModelRequest ActionUpdateClubInfo_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionUpdateClubInfo_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionUpdateClubInfo_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionUpdateClubInfo_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// The request and reject _1 actions, like their field-based forms, add the same single key
		/// and differ only by action name.
		/// </summary>
		public DataModelRequest ActionRequestJoinClub_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionRequestJoinClub_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionRequestJoinClub_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionRequestJoinClub_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Same as ActionRequestJoinClub_1 apart from the action name "actionRejectJoinClub_1".
		/// </summary>
		public DataModelRequest ActionRejectJoinClub_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionRejectJoinClub_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionRejectJoinClub_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionRejectJoinClub_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// The "member" default of ActionJoinClub's position does not apply; only parms is added.
		/// </summary>
		public DataModelRequest ActionJoinClub_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionJoinClub_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionJoinClub_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionJoinClub_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// There is no separate isKicked bool; only parms is added.
		/// </summary>
		public DataModelRequest ActionLeaveClub_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionLeaveClub_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionLeaveClub_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionLeaveClub_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// No limit or lastEvaluatedKey defaults are applied; the search criteria travel only
		/// inside parms.
		/// </summary>
		public DataModelRequest ActionSearchClub_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionSearchClub_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionSearchClub_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionSearchClub_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// The leader and member ids of ActionChangeClubPosition are not separate parameters here;
		/// one parms object stands in for them.
		/// </summary>
		public DataModelRequest ActionChangeClubPosition_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionChangeClubPosition_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionChangeClubPosition_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionChangeClubPosition_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// The limit default of 10 from ActionGetClubList does not apply, and no "version" key is
		/// added.
		/// </summary>
		public DataModelRequest ActionGetClubList_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionGetClubList_1(conditions, jsonResponseHandler);
        }
		
		public DataModelRequest ActionGetClubList_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetClubList_1", jsonResponseHandler, conditions);
        }
		/// <summary>
		/// Wraps parms for "actionGetChatRoomHistory_1" in the same way as the other _1 actions.
		/// </summary>
		public DataModelRequest ActionGetChatRoomHistory_1(object parms = null, JsonResponseHandler jsonResponseHandler = null)
        {
			var conditions = new DataModel.Conditions();
			conditions.Add("parms", parms);

            return ActionGetChatRoomHistory_1(conditions, jsonResponseHandler);
        }
		
		/// <summary>
		/// The name passed here is the last entry of the constructor string, which ends without a
		/// trailing ";".
		/// </summary>
		public DataModelRequest ActionGetChatRoomHistory_1(DataModel.Conditions conditions, JsonResponseHandler jsonResponseHandler)
        {
            return GetModelRequest("actionGetChatRoomHistory_1", jsonResponseHandler, conditions);
        }
    }
}
