/*
 * Keeps a set of items, each subscribed to a keyed event under an integer key taken from the item.
 * The dictionary maps each item to the exact Action it registered, so that same delegate can later
 * be unsubscribed. When the event calls an item's action, the action unsubscribes itself and
 * removes the item. Add, Remove and Clear keep membership and subscriptions in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvdaFen;
using SellaZo.Models.DB;
using UnityEngine;


public class RemoveSelfOnSubscribedEventGroup<T> : IEnumerable<T> {
	private const string ERROR_TAG = "RemoveSelfOnSubscribedEventGroup";

	private Func<T, int> _getSubscriptionKeyAction;
	private ISubscribable _subscribedEvent;
	private object _subscriber;
	private Dictionary<T, Action> _subscribedActions;

	public RemoveSelfOnSubscribedEventGroup(
		ISubscribable subscribedEvent, object subscriber,
		Func<T, int> getSubscriptionKeyAction) {
		_subscribedEvent = subscribedEvent;
		_subscriber = subscriber;
		_subscribedActions = new Dictionary<T, Action>();
		_getSubscriptionKeyAction = getSubscriptionKeyAction;
	}

	/// <summary>
	/// The closure reads _subscribedActions[t] when it runs, which is the same delegate Add stored
	/// and subscribed.
	/// </summary>
	private Action GetSubscribedAction(T t) {
		return () => {
			_subscribedEvent.Unsubscribe(_getSubscriptionKeyAction(t), _subscriber, _subscribedActions[t]);
			_subscribedActions.Remove(t);
		};
	}

	public void Add(T t) {
		// Duplicates are logged and ignored, so one item never holds two subscriptions.
		if (t != null && _subscribedActions.ContainsKey(t)) {
			EvdaFenDebugTrace.TaggedError(ERROR_TAG, string.Format("Attempting to add key {0} that already exists. Ignoring.", t));
			return;
		}

		var action = GetSubscribedAction(t);
		_subscribedActions.Add(t, action);
		// Subscribes after storing the action, so the dictionary lookup succeeds.
		_subscribedEvent.Subscribe(_getSubscriptionKeyAction(t), _subscriber, _subscribedActions[t]);
	}

	public void AddRange(IEnumerable<T> tList) {
		foreach (var t in tList) {
			// Null items are skipped here.
			if (t != null) {
				Add(t);
			}
		}
	}

	public void Remove(T t) {
		if (!_subscribedActions.ContainsKey(t)) {
			EvdaFenDebugTrace.TaggedError(ERROR_TAG, string.Format("Attempting to remove key {0} that does not exist. Ignoring.", t));
			return;
		}

		_subscribedEvent.Unsubscribe(_getSubscriptionKeyAction(t), _subscriber, _subscribedActions[t]);
		_subscribedActions.Remove(t);
	}

	public void RemoveRange(IEnumerable<T> tList) {
		foreach (var t in tList) {
			Remove(t);
		}
	}

	/// <summary>
	/// Every key is unsubscribed before the dictionary is emptied.
	/// </summary>
	public void Clear() {
		foreach (var key in _subscribedActions.Keys) {
			_subscribedEvent.Unsubscribe(_getSubscriptionKeyAction(key), _subscriber, _subscribedActions[key]);
		}
		_subscribedActions.Clear();
	}

	public bool Contains(T t) {
		return _subscribedActions.ContainsKey(t);
	}

	public bool Any(Func<T, bool> predicate) {
		return _subscribedActions.Keys.Any(predicate);
	}

	public int Count {
		get { return _subscribedActions.Keys.Count; }
	}

	/// <summary>
	/// Enumerates the live keys, so callers must not remove items during enumeration.
	/// </summary>
	public IEnumerator<T> GetEnumerator() {
		return _subscribedActions.Keys.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator() {
		return GetEnumerator();
	}
}
