namespace UIKit {
	/// <summary>
	/// Keys of the two controllers taking part in a transition.
	/// </summary>
	public enum UITransitionContext {
		From,
		To
	}
}
