// Stand-in for MvvmCross's ICommand extension Execute() (a command run without a parameter).
using System.Windows.Input;

/// <summary>
/// In the global namespace: its callers (views in the global namespace and under Assets.Project,
/// view models importing Cirrious.MvvmCross.ViewModels) share no imported namespace.
/// </summary>
public static class MvxCommandExtensions
{
    public static void Execute(this ICommand command)
    {
        command.Execute(null);
    }
}
