public enum AlertActionStyle
{
	Default,
	Cancel
}
