using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using UIKit;

/// <summary>
/// A bindable view with a typed view model.
/// </summary>
public abstract class BaseView<TViewModel> : BaseView where TViewModel : class, IMvxViewModel
{
	public new TViewModel ViewModel
	{
		get { return (TViewModel)base.ViewModel; }
		set { base.ViewModel = value; }
	}
}

/// <summary>
/// A bindable view that is not a view controller: its data context is set from outside (a
/// binding or its owner). Disposables and the bindings go with the view or its data context.
/// </summary>
public abstract class BaseView : UIView, IMvxBindingContextOwner, IMvxDataConsumer
{
	private List<IDisposable> _disposables = new List<IDisposable>();

	public IMvxBindingContext BindingContext { get; set; }

	public object DataContext
	{
		get { return BindingContext.DataContext; }
		set
		{
			// A view whose data context is cleared (before it goes) lets go of what it subscribed to.
			if (value == null)
				ClearDisposables();
			BindingContext.DataContext = value;
		}
	}

	public IMvxViewModel ViewModel
	{
		get { return DataContext as IMvxViewModel; }
		set { DataContext = value; }
	}

	protected override void Awake()
	{
		BindingContext = new MvxBindingContext();
		base.Awake();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			ClearDisposables();
			if (BindingContext != null)
				this.ClearAllBindings();
		}
		base.Dispose(disposing);
	}

	protected void AddDisposable(IDisposable disposable)
	{
		_disposables.Add(disposable);
	}

	protected void RemoveDisposable(IDisposable disposable)
	{
		disposable.Dispose();
		_disposables.Remove(disposable);
	}

	public void ClearDisposables()
	{
		foreach (IDisposable disposable in _disposables)
		{
			disposable.Dispose();
		}
		_disposables.Clear();
	}

	protected IMvxMessenger MvxMessenger
	{
		get { return Mvx.Resolve<IMvxMessenger>(); }
	}

	public void Publish(MvxMessage message)
	{
		MvxMessenger.Publish(message);
	}

	public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> action, string tag = null) where TMessage : MvxMessage
	{
		MvxSubscriptionToken subscriptionToken = MvxMessenger.Subscribe<TMessage>(action, MvxReference.Weak, tag);
		AddDisposable(subscriptionToken);
		return subscriptionToken;
	}

	public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> action, string tag = null) where TMessage : MvxMessage
	{
		MvxSubscriptionToken subscriptionToken = MvxMessenger.SubscribeOnMainThread<TMessage>(action, MvxReference.Weak, tag);
		AddDisposable(subscriptionToken);
		return subscriptionToken;
	}

	public void Unsubscribe(MvxSubscriptionToken token)
	{
		RemoveDisposable(token);
	}
}
