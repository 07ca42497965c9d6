// Stand-in for MvvmCross's IMvxMainThreadDispatcher (Cirrious.CrossCore.Core).
using System;

namespace Cirrious.CrossCore.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }
}
