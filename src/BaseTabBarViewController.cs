/*
 * Gives a tab bar controller a typed view model and a list of disposables that are released when
 * it is disposed. Messenger subscriptions add their tokens to that list, so they end with the
 * view. On dispose, the list is cleared before the base dispose runs, and an owned view model is
 * disposed after it.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.ViewModels;

/// <summary>
/// The game's tab bar controller, with the same typed view model, disposables and messenger
/// helpers as BaseViewController.
/// </summary>
public abstract class BaseTabBarViewController<TViewModel> : MvxTabBarViewController where TViewModel : class, IMvxViewModel
{
	private List<IDisposable> _disposables = new List<IDisposable>();

	public new TViewModel ViewModel
	{
		get { return (TViewModel)base.ViewModel; }
		set { base.ViewModel = value; }
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			ClearDisposables();
			// The view model is taken only for a view with both a request and a binding context,
			// and it is read before base.Dispose runs.
			var ownedViewModel = Request != null && BindingContext != null ? base.ViewModel as IDisposable : null;
			base.Dispose(disposing);
			if (ownedViewModel != null)
				ownedViewModel.Dispose();
			return;
		}
		base.Dispose(disposing);
	}

	protected void AddDisposable(IDisposable disposable)
	{
		_disposables.Add(disposable);
	}

	protected void RemoveDisposable(IDisposable disposable)
	{
		// Disposes even a disposable that was never added.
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
		// The token goes into the list, which keeps it referenced for the view's life and disposes
		// it on dispose.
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
