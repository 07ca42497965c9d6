/// <summary>
/// State of a network load.
/// </summary>
public enum LoadingStatus
{
	IDLE,
	LOADING,
	SUCCESS,
	FAIL,
	EMPTY
}
