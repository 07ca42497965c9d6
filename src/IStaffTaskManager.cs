/// <summary>
/// What a staff member's AI tells the manager that hands out staff tasks.
/// </summary>
public interface IStaffTaskManager
{
    void NotifyStaffTaskComplete(StaffAIModel caller);
}
