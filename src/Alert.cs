using System.Collections.Generic;

/// <summary>
/// What an alert popup shows: title, text, its actions with their icons, and whether it has a
/// close button. Confirmed records whether the player took the action or dismissed it.
/// </summary>
public class Alert
{
	public string Title { get; set; }
	public string Content { get; set; }
	public bool ShowCloseButton { get; set; }
	public List<AlertAction> AlertActions { get; set; }
	public List<AlertIcon> AlertIcons { get; set; }
	public bool Confirmed { get; set; }
}
