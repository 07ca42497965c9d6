using UnityEngine;

/// <summary>
/// Holds the end-of-animation callback and the SolvavoLoader it belongs with.
/// </summary>
public class AnimationFSM : ScriptableObject
{

		/// <summary>
		/// Fire on animation finished
		/// </summary>
		public System.Action<AnimationEvent> EndAction;
		
		public EvdaFen.Solvavo.SolvavoLoader theObject;
	
}
