/*
 * Keeps lists of callbacks for each character, grouped by subscriber, and runs them when a
 * messenger message says a character view is switching to Move mode. Subscribe and SubscribeOnce
 * add callbacks, and Unsubscribe and UnsubscribeAll remove them. Single-use callbacks are dropped
 * after their first run. The constructor registers a weak messenger subscription whose token is
 * kept in a disposables list, which Dispose(true) disposes and clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore;
using EvdaFen;
using SellaZo.Services;

public class CharacterChangeEvent : ISubscribable
{
	/// <summary>
	/// Wraps a callback with a flag saying whether it is removed after its first run. Matching
	/// compares delegates with ==, so delegates with the same target and method count as the same
	/// action.
	/// </summary>
	private class CharacterChangeAction
	{
		private Action _action { get; set; }

		public CharacterChangeAction (Action action, bool singleUse = false)
		{
			_action = action;
			SingleUse = singleUse;
		}

		public bool SingleUse {
			get;
			private set;
		}

		public void Execute ()
		{
			_action.Invoke();
		}

		public bool MatchesAction(Action action)
		{
			return _action == action;
		}
	}

	private Dictionary<int, Dictionary<object, List<CharacterChangeAction>>> _mCharacterChangeSubscriptions;

	/// <summary>
	/// Created on first access, so callers never see null.
	/// </summary>
	private Dictionary<int, Dictionary<object, List<CharacterChangeAction>>> _characterChangeSubscriptions {
		get {
			if (_mCharacterChangeSubscriptions == null) {
				_mCharacterChangeSubscriptions = new Dictionary<int, Dictionary<object, List<CharacterChangeAction>>> ();
			}

			return _mCharacterChangeSubscriptions;
		}
	}

	public CharacterChangeEvent()
	{
		Subscribe<CharacterCollectionViewChangeModeMessage> (OnCharacterCollectionViewChangeMode);
	}

	/// <summary>
	/// Creates an empty entry for an unknown character, so even an Unsubscribe call for that
	/// character adds a key.
	/// </summary>
	private Dictionary<object, List<CharacterChangeAction>> GetSubscriberDictionary (int characterId)
	{
		if (!_characterChangeSubscriptions.ContainsKey (characterId)) {
			_characterChangeSubscriptions.Add (characterId, new Dictionary<object, List<CharacterChangeAction>> ());
		}
		return _characterChangeSubscriptions [characterId];
	}

	/// <summary>
	/// Returns a new flat list across all subscribers, or an empty list when the character has no
	/// entry. Callers loop over this copy, so callbacks that change the stored lists do not disturb
	/// the loop.
	/// </summary>
	private IList<CharacterChangeAction> GetSubscribedActions (int characterId)
	{
		var actions = new List<CharacterChangeAction> ();
		if (_characterChangeSubscriptions.ContainsKey (characterId)) {
			foreach (List<CharacterChangeAction> list in _characterChangeSubscriptions [characterId].Values) {
				actions.AddRange (list);
			}
		}
		return actions;
	}

	private void Subscribe(int characterId, object subscriber, CharacterChangeAction characterChangeAction)
	{
		Dictionary<object, List<CharacterChangeAction>> subscriberDictionary = GetSubscriberDictionary (characterId);
		if (!subscriberDictionary.ContainsKey (subscriber)) {
			subscriberDictionary.Add (subscriber, new List<CharacterChangeAction> ());
		}

		// Duplicates are allowed: adding the same action twice makes it run twice.
		subscriberDictionary [subscriber].Add (characterChangeAction);
	}

	public void Subscribe(int characterId, object subscriber, Action onChangeAction)
	{
		Subscribe (characterId, subscriber, new CharacterChangeAction (onChangeAction));
	}

	public void SubscribeOnce(int characterId, object subscriber, Action onChangeAction)
	{
		Subscribe (characterId, subscriber, new CharacterChangeAction (onChangeAction, true));
	}

	public void Unsubscribe(int characterId, object subscriber, Action onChangeAction)
	{
		Dictionary<object, List<CharacterChangeAction>> subscriberDictionary = GetSubscriberDictionary (characterId);
		if(!subscriberDictionary.ContainsKey(subscriber)) {
			EvdaFenDebugTrace.Error(string.Format("Cannot unsubscribe from CharacterId {0} without first subscribing.", characterId));
			return;
		}
		// Only the first matching entry is removed, so one call undoes one of two duplicate
		// subscriptions.
		CharacterChangeAction actionToRemove = subscriberDictionary [subscriber].FirstOrDefault (x => x.MatchesAction (onChangeAction));
		if (actionToRemove == null) {
			EvdaFenDebugTrace.Error(string.Format("Cannot unsubscribe from CharacterId {0} with that action, because it is not subscribed.", characterId));
			return;
		}
		subscriberDictionary [subscriber].Remove (actionToRemove);
		// Drops a subscriber whose list is now empty, so later ContainsKey checks report it as
		// unsubscribed.
		if (subscriberDictionary [subscriber].Count == 0) {
			subscriberDictionary.Remove (subscriber);
		}
	}

	public void UnsubscribeAll(int characterId, object subscriber)
	{
		var subscriberDictionary = GetSubscriberDictionary (characterId);
		if (!subscriberDictionary.ContainsKey (subscriber)) {
			return;
		}
		// Empties the list but keeps the subscriber key, unlike Unsubscribe.
		subscriberDictionary [subscriber].Clear();
	}

	private void OnCharacterCollectionViewChangeMode(CharacterCollectionViewChangeModeMessage message)
	{
		// Messages for any other mode are ignored.
		if (message.ChangeTo == CharacterCollectionViewMode.Move) {
			var characterId = message.Character.CharacterId;
			IList<CharacterChangeAction> subscribedActions = GetSubscribedActions (characterId);

			List<CharacterChangeAction> singleUseActions = new List<CharacterChangeAction> ();
			foreach (var characterChangeAction in subscribedActions) {
				characterChangeAction.Execute ();
				if (characterChangeAction.SingleUse) {
					singleUseActions.Add (characterChangeAction);
				}
			}

			// Removal waits until every action has run, then takes each single-use action out of
			// every subscriber list for this character.
			foreach (var characterChangeAction in singleUseActions) {
				subscribedActions.Remove (characterChangeAction);
				foreach (List<CharacterChangeAction> list in GetSubscriberDictionary (characterId).Values) {
					list.Remove (characterChangeAction);
				}
			}
		}
	}

	public CustomerAIModel GetAI(OmgCharacter omgCharacter)
	{
		// Looks through the character component's children for a RAIN AIRig and returns the
		// CustomerAIModel custom element of its AI.
		return omgCharacter.CharacterComponent.GetComponentInChildren<RAIN.Core.AIRig> ().AI.GetCustomElement<CustomerAIModel> ();
	}

    protected IMvxMessenger MvxMessenger
    {
        get
        {
            if (_mvxMessenger == null)
            {
                _mvxMessenger = Mvx.Resolve<IMvxMessenger>();
            }

            return _mvxMessenger;
        }
    }

    private void Publish(MvxMessage message)
    {
        MvxMessenger.Publish(message);
    }

    private MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> action, string tag = null) where TMessage : MvxMessage
    {
        // The weak reference means the messenger does not keep this object alive. The token is
        // stored so that Dispose can end the subscription.
        var token = MvxMessenger.Subscribe<TMessage>(action, MvxReference.Weak, tag);
        // _disposables is initialized at its declaration, which runs before the constructor body,
        // so this call also works from the constructor.
        AddDisposable(token);
        return token;
    }
    
    private MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> action, string tag = null) where TMessage : MvxMessage
    {
        var token = MvxMessenger.SubscribeOnMainThread<TMessage>(action, MvxReference.Weak, tag);
        AddDisposable(token);
        return token;
    }
    
    private void Unsubscribe(MvxSubscriptionToken token)
    {
        RemoveDisposable(token);
        token.Dispose();
    }
    
    #region .ctor, Idisposable, AddDisposible, RemoveDisposable

    /// <summary>
    /// The finalizer passes false, so the stored tokens are not touched on this path.
    /// </summary>
    ~CharacterChangeEvent()
    {
        Dispose(false);
    }
    
    public void Dispose()
    {
        this.Dispose(true);

        // After an explicit Dispose the finalizer no longer runs.
        GC.SuppressFinalize(this);
    }
    
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            foreach (var disposable in _disposables)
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

    private IMvxMessenger _mvxMessenger;
    private List<IDisposable> _disposables = new List<IDisposable>();

    #endregion
}
