/*
 * Keeps callbacks per user furniture id, grouped by subscriber object, and runs them from
 * messenger notifications. The constructor subscribes to two message types on the MvvmCross
 * messenger. When a collection view switches a piece of furniture to Move mode, every callback
 * registered for that furniture's id runs, and the single-use ones are then removed. When a
 * furniture update reports Remove, all subscribers for that id are dropped. Messenger subscription
 * tokens are collected so Dispose can release them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using EvdaFen;
using SellaZo.Services;
using UnityEngine;

public class FurnitureChangeEvent : ISubscribable
{
	/// <summary>
	/// Holds the messenger subscription tokens from Subscribe&lt;TMessage&gt; until Dispose or
	/// Unsubscribe(token) releases them.
	/// </summary>
	private readonly List<IDisposable> _disposables = new List<IDisposable>();
	/// <summary>
	/// Keyed by user furniture id, then by subscriber object, then that subscriber's actions in the
	/// order they were added.
	/// </summary>
	private Dictionary<int, Dictionary<object, List<FurnitureChangeAction>>> _mFurnitureChangeSubscriptions;
	private IMvxMessenger _mvxMessenger;

	public FurnitureChangeEvent()
	{
		// Both subscriptions use weak references; their tokens go into _disposables.
		Subscribe<FurnitureCollectionViewChangeModeMessage>(OnFurnitureCollectionViewChangeMode);
		Subscribe<FurnitureUpdatedMessage>(OnFurnitureUpdated);
	}

	private Dictionary<int, Dictionary<object, List<FurnitureChangeAction>>>
		_furnitureChangeSubscriptions {
		get
		{
			if (_mFurnitureChangeSubscriptions == null)
				_mFurnitureChangeSubscriptions = new Dictionary<int, Dictionary<object, List<FurnitureChangeAction>>>();
			return _mFurnitureChangeSubscriptions;
		}
	}

	#region Private Methods

	/// <summary>
	/// Adds an empty inner dictionary for an unseen id, so callers never get null; note that
	/// calling it also creates the entry.
	/// </summary>
	private Dictionary<object, List<FurnitureChangeAction>> GetSubscriberDictionary(int userFurnitureId)
	{
		if (!_furnitureChangeSubscriptions.ContainsKey(userFurnitureId))
			_furnitureChangeSubscriptions.Add(userFurnitureId, new Dictionary<object, List<FurnitureChangeAction>>());
		return _furnitureChangeSubscriptions[userFurnitureId];
	}

	/// <summary>
	/// Copies every subscriber's actions into a new list, so callbacks that change subscriptions
	/// while running do not alter the list being iterated. An unknown id gives an empty list and
	/// adds no entry.
	/// </summary>
	private IList<FurnitureChangeAction> GetSubscribedActions(int userFurnitureId)
	{
		var results = new List<FurnitureChangeAction>();
		if (_furnitureChangeSubscriptions.ContainsKey(userFurnitureId))
		{
			foreach (var actions in _furnitureChangeSubscriptions[userFurnitureId].Values)
			{
				results.AddRange(actions);
			}
		}
		return results;
	}

	/// <summary>
	/// Duplicates are allowed: registering the same delegate twice stores two entries, and both
	/// run.
	/// </summary>
	private void Subscribe(int userFurnitureId, object subscriber, FurnitureChangeAction furnitureChangeAction)
	{
		var dictionary = GetSubscriberDictionary(userFurnitureId);
		if (!dictionary.ContainsKey(subscriber))
		{
			dictionary.Add(subscriber, new List<FurnitureChangeAction>());
		}
		dictionary[subscriber].Add(furnitureChangeAction);
	}

	#endregion

	#region Public Methods

	public void Subscribe(int userFurnitureId, object subscriber, Action onChangeAction)
	{
		Subscribe(userFurnitureId, subscriber, new FurnitureChangeAction(onChangeAction));
	}

	/// <summary>
	/// The action is removed after it has run once on a Move notification.
	/// </summary>
	public void SubscribeOnce(int userFurnitureId, object subscriber, Action onChangeAction)
	{
		Subscribe(userFurnitureId, subscriber, new FurnitureChangeAction(onChangeAction, true));
	}


	public void Unsubscribe(int userFurnitureId, object subscriber, Action onChangeAction)
	{
		var dictionary = GetSubscriberDictionary(userFurnitureId);
		if (!dictionary.ContainsKey(subscriber))
		{
			EvdaFenDebugTrace.Error(string.Format("Cannot unsubscribe from UserFurnitureId {0} without first subscribing.",
			                                     userFurnitureId));
			return;
		}

		// Delegate equality compares target and method, so a new lambda with the same body will
		// not match; only the first matching entry is removed.
		FurnitureChangeAction foundAction = dictionary[subscriber].FirstOrDefault(x => x.MatchesAction(onChangeAction));
		if (foundAction == null)
		{
			EvdaFenDebugTrace.Error(string.Format(
				"Cannot unsubscribe from UserFurnitureId {0} with that action, because it is not subscribed.",
				userFurnitureId));
			return;
		}
		dictionary[subscriber].Remove(foundAction);
		// Drops the subscriber key once its last action is gone.
		if (dictionary[subscriber].Count == 0)
		{
			dictionary.Remove(subscriber);
		}
	}

	public void UnsubscribeAll(int userFurnitureId, object subscriber)
	{
		var dictionary = GetSubscriberDictionary(userFurnitureId);
		if (!dictionary.ContainsKey(subscriber))
		{
			return;
		}
		dictionary[subscriber].Clear();
	}

	#endregion

	#region Notifications

	private void OnFurnitureCollectionViewChangeMode(FurnitureCollectionViewChangeModeMessage message)
	{
		// Every other mode is ignored.
		if (message.ChangeTo == FurnitureCollectionViewMode.Move)
		{
			int userFurnitureId = message.Furniture.UserFurniture.UserFurnitureId;
			IList<FurnitureChangeAction> furnitureChangeActions = GetSubscribedActions(userFurnitureId);
			var singleUseActions = new List<FurnitureChangeAction>();
			foreach (FurnitureChangeAction furnitureChangeAction in furnitureChangeActions)
			{
				furnitureChangeAction.Execute();
				if (furnitureChangeAction.SingleUse)
				{
					singleUseActions.Add(furnitureChangeAction);
				}
			}
			// Removal waits until every action has run. Matching is by reference on the wrapper
			// instance, so if a subscriber holds once-action A and ordinary action B, only B
			// remains afterwards.
			foreach (FurnitureChangeAction singleUseAction in singleUseActions)
			{
				foreach (var actions in GetSubscriberDictionary(userFurnitureId).Values)
				{
					actions.Remove(singleUseAction);
				}
			}
		}
	}

	private void OnFurnitureUpdated(FurnitureUpdatedMessage message)
	{
		if (message.UpdateType == FurnitureUpdateType.Remove)
		{
			// Need to remove this furniture from our event subscriptions
			GetSubscriberDictionary(message.UserFurnitureId).Clear();
		}
	}

	#endregion
	
	/// <summary>
	/// Wraps a delegate together with its single-use flag.
	/// </summary>
	private class FurnitureChangeAction
	{
		public FurnitureChangeAction(Action action, bool singleUse = false)
		{
			SingleUse = singleUse;
			_action = action;
		}

		public bool SingleUse { get; private set; }
		private Action _action { get; set; }

		public void Execute()
		{
			_action();
		}
		public bool MatchesAction(Action action)
		{
			return _action == action;
		}
	}

	public CustomerAIModel GetAI(OmgCharacter omgCharacter)
	{
		// Finds the AIRig in the children of the character's component and reads its
		// CustomerAIModel custom element.
		return omgCharacter.CharacterComponent.GetComponentInChildren<RAIN.Core.AIRig>().AI.GetCustomElement<CustomerAIModel>();
	}

	#region MVVX Stuff

	protected IMvxMessenger MvxMessenger
	{
		get
		{
			if (_mvxMessenger == null)
			{
				// Resolved through the Mvx IoC container on first use, then cached.
				_mvxMessenger = Mvx.Resolve<IMvxMessenger>();
			}
			return _mvxMessenger;
		}
	}

	private void Publish(MvxMessage message)
	{
		MvxMessenger.Publish(message);
	}

	private MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> action, string tag = null)
		where TMessage : MvxMessage
	{
		MvxSubscriptionToken token = MvxMessenger.Subscribe(action, MvxReference.Weak, tag);
		AddDisposable(token);
		return token;
	}

	private MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> action, string tag = null)
		where TMessage : MvxMessage
	{
		MvxSubscriptionToken token = MvxMessenger.SubscribeOnMainThread(action, MvxReference.Weak, tag);
		AddDisposable(token);
		return token;
	}

	/// <summary>
	/// Takes the token out of the tracked list before disposing it, so Dispose will not release it
	/// a second time.
	/// </summary>
	private void Unsubscribe(MvxSubscriptionToken token)
	{
		RemoveDisposable(token);
		token.Dispose();
	}

	~FurnitureChangeEvent()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Only the disposing path releases the tokens and empties the list, so a second Dispose call
	/// finds nothing to release.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			foreach (IDisposable disposable in _disposables)
			{
				disposable.Dispose();
			}
			_disposables.Clear();
		}
	}

	protected void AddDisposable(IDisposable disposable)
	{
		_disposables.Add(disposable);
	}

	protected void RemoveDisposable(IDisposable disposable)
	{
		_disposables.Remove(disposable);
	}
	#endregion
}
