// Stand-in for MvvmCross's views container (Cirrious.MvvmCross.Views): which view type shows which view model type.
using System;
using System.Collections.Generic;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.MvvmCross.Views
{
    public interface IMvxViewsContainer
    {
        void Add(Type viewModelType, Type viewType);
        void AddAll(IDictionary<Type, Type> viewModelViewLookup);
        Type GetViewType(Type viewModelType);
    }

    public abstract class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> _bindingMap = new Dictionary<Type, Type>();

        public void Add(Type viewModelType, Type viewType)
        {
            _bindingMap[viewModelType] = viewType;
        }

        public void AddAll(IDictionary<Type, Type> viewModelViewLookup)
        {
            foreach (var pair in viewModelViewLookup)
                Add(pair.Key, pair.Value);
        }

        public Type GetViewType(Type viewModelType)
        {
            Type viewType;
            if (viewModelType != null && _bindingMap.TryGetValue(viewModelType, out viewType))
                return viewType;
            throw new MvxException("View not found for {0}", viewModelType == null ? "null" : viewModelType.FullName);
        }
    }
}
