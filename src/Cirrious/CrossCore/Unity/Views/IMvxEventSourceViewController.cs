using System;

namespace Cirrious.CrossCore.Unity.Views
{
    /// <summary>
    /// A view controller that reports its life cycle calls as events, so adapters can hook in.
    /// </summary>
    public interface IMvxEventSourceViewController
    {
        event EventHandler ViewDidLoadCalled;
        event EventHandler ViewWillAppearCalled;
        event EventHandler ViewDidAppearCalled;
        event EventHandler ViewWillDisappearCalled;
        event EventHandler ViewDidDisappearCalled;
        event EventHandler DisposeCalled;
    }
}
