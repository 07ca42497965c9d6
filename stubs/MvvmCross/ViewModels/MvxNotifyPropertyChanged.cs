// Stand-in for MvvmCross's MvxNotifyPropertyChanged (Cirrious.MvvmCross.ViewModels): PropertyChanged raised
// by name or by () => Property, moved to the main thread when raised elsewhere.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;

namespace Cirrious.MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(MvxPropertyNameExtensions.GetPropertyNameFromExpression(property));
        }

        /// <summary>The studio's addition, called with the old and new values; raised as the one-argument form.</summary>
        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> property, T oldValue, T newValue)
        {
            RaisePropertyChanged(property);
        }

        public virtual void RaisePropertyChanged(string whichProperty)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        public virtual void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            Action raise = () =>
            {
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, changedArgs);
            };
            InvokeOnMainThread(raise);
        }
    }
}
