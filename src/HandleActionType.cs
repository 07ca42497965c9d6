/// <summary>
/// What a staff task asks a staff member to do.
/// </summary>
public enum HandleActionType
{
    Stock,
    CleanUp,
    ReceiveMoney,
    WorkRegister,
    Assist,
    Advice
}
