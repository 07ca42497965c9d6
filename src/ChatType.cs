/// <summary>
/// The kinds of club chat messages; a message names its kind in its JSON (MessageType).
/// </summary>
public enum ChatType
{
	CHAT_MESSAGE,
	JOIN_CLUB,
	LEAVE_CLUB,
	DELETE_MESSAGE,
	EVENT_MESSAGE,
	UPDATE_CLUB,
	CHANGE_LEADER,
	LIKE_MESSAGE,
	UNLIKE_MESSAGE,
	BOUTIQUE_MESSAGE,
	OUTFIT_MESSAGE,
}
