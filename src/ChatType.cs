/// <summary>
/// The kind of a club chat message; messages carry it by name.
/// </summary>
public enum ChatType
{
    CHAT_MESSAGE,
    EVENT_MESSAGE,
    OUTFIT_MESSAGE,
    BOUTIQUE_MESSAGE,
    LIKE_MESSAGE,
    UNLIKE_MESSAGE,
    DELETE_MESSAGE,
    JOIN_CLUB,
    LEAVE_CLUB,
    CHANGE_LEADER,
    UPDATE_CLUB
}
