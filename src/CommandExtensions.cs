using System.Windows.Input;

/// <summary>
/// Runs a command that takes no parameter.
/// </summary>
public static class CommandExtensions
{
	public static void Execute(this ICommand command)
	{
		command.Execute(null);
	}
}
