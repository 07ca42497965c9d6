namespace Cirrious.MvvmCross.Unity.Views
{
    /// <summary>
    /// Marks a class that may create views through IMvxUnityViewCreator.
    /// </summary>
    public interface IMvxCanCreateUnityView
    {
    }
}
