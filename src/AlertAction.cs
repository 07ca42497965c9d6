/// <summary>
/// One button of an alert.
/// </summary>
public class AlertAction
{
	public string Title { get; set; }
	public AlertActionStyle Style { get; set; }
}
