using System;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using UnityEngine;

namespace Cirrious.MvvmCross.Unity.Views
{
    /// <summary>
    /// Creates the view of a request: the prefab named by the view's MvxUnityView attribute is
    /// loaded and copied, and the view component is taken from the copy (added when the prefab
    /// lacks it). While the view is made, the request is the current request.
    /// </summary>
    public class MvxUnityViewsContainer
        : MvxViewsContainer
          , IMvxUnityViewCreator
          , IMvxCurrentRequest
    {
        public MvxViewModelRequest CurrentRequest { get; private set; }

        public virtual IMvxUnityView CreateView(MvxViewModelRequest request)
        {
            try
            {
                CurrentRequest = request;
                var viewType = GetViewType(request.ViewModelType);
                if (viewType == null)
                    throw new MvxException("View Type not found for " + request.ViewModelType);

                var view = CreateViewOfType(viewType);
                view.Request = request;
                return view;
            }
            finally
            {
                CurrentRequest = null;
            }
        }

        public virtual IMvxUnityView CreateView(IMvxViewModel viewModel)
        {
            return CreateView(new MvxViewModelInstanceRequest(viewModel));
        }

        protected virtual IMvxUnityView CreateViewOfType(Type viewType)
        {
            GameObject viewObject = null;
            var attribute = (MvxUnityViewAttribute)Attribute.GetCustomAttribute(viewType, typeof(MvxUnityViewAttribute));
            if (attribute != null)
            {
                // The prefab is asked for by the view's type, so its root carries the view.
                var prefab = Resources.Load(attribute.Url, viewType) as Component;
                if (prefab != null)
                    viewObject = (GameObject)UnityEngine.Object.Instantiate(prefab.gameObject);
            }
            if (viewObject == null)
                viewObject = new GameObject(viewType.Name);
            viewObject.name = viewType.Name;

            var component = viewObject.GetComponent(viewType) ?? viewObject.AddComponent(viewType);
            var view = component as IMvxUnityView;
            if (view == null)
                throw new MvxException("View not loaded for " + viewType);
            return view;
        }
    }
}
