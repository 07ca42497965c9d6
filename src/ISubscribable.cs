using System;

/// <summary>
/// An event source keyed by an id: a subscriber registers actions run when that id changes.
/// </summary>
public interface ISubscribable
{
	void Subscribe(int key, object subscriber, Action onChangeAction);
	void Unsubscribe(int key, object subscriber, Action onChangeAction);
}
