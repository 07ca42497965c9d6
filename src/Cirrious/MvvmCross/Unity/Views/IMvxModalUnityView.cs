namespace Cirrious.MvvmCross.Unity.Views
{
    /// <summary>
    /// Marks a view that the presenter shows modally, above everything else.
    /// </summary>
    public interface IMvxModalUnityView : IMvxUnityView
    {
    }
}
