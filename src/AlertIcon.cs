/// <summary>
/// The sprite and label shown on an alert's button.
/// </summary>
public class AlertIcon
{
	public string SpriteName { get; set; }
	public string Title { get; set; }
}
