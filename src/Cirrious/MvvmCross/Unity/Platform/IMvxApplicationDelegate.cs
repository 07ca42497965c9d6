namespace Cirrious.MvvmCross.Unity.Platform
{
    /// <summary>
    /// The application's start component, handed to the setup and the presenter.
    /// </summary>
    public interface IMvxApplicationDelegate
    {
    }
}
