// Part of the MvvmCross stand-in (Cirrious.CrossCore): holds a handler without keeping its owner alive.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Cirrious.CrossCore
{
    /// <summary>
    /// A handler on an object is held through a weak reference to that object and its method. A
    /// static handler, or one on a compiler-made closure (which nothing else holds), is held as is.
    /// </summary>
    internal sealed class MvxWeakDelegate
    {
        private readonly Delegate _strong;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;

        public MvxWeakDelegate(Delegate handler)
        {
            var target = handler.Target;
            if (target == null || target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                _strong = handler;
            }
            else
            {
                _target = new WeakReference(target);
                _method = handler.Method;
            }
        }

        public bool IsAlive
        {
            get { return _strong != null || _target.IsAlive; }
        }

        /// <summary>Calls the handler; false when its owner is gone.</summary>
        public bool TryInvoke(params object[] args)
        {
            object target = null;
            if (_strong == null)
            {
                target = _target.Target;
                if (target == null)
                    return false;
            }
            try
            {
                if (_strong != null)
                    _strong.DynamicInvoke(args);
                else
                    _method.Invoke(target, args);
            }
            catch (TargetInvocationException exception)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
            return true;
        }
    }
}
