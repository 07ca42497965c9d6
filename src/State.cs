/// <summary>
/// Current state of an ElvoriaGameObject as reported to OnStateChanged.
/// </summary>
public enum State
{
}
