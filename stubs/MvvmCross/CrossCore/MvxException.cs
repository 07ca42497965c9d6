// Stand-in for MvvmCross's MvxException (Cirrious.CrossCore.Exceptions).
using System;

namespace Cirrious.CrossCore.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException() { }
        public MvxException(string message) : base(message) { }
        public MvxException(string messageFormat, params object[] args) : base(string.Format(messageFormat, args)) { }
        public MvxException(Exception innerException, string messageFormat, params object[] args)
            : base(string.Format(messageFormat, args), innerException) { }
    }
}
