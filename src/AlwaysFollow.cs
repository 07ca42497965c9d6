using UnityEngine;

/// <summary>
/// Target is for UI Anchor icon, always follow character's head, setting UI Anchor to character does not work
/// </summary>
public class AlwaysFollow : MonoBehaviour
{
	public Transform target = null;

	void Start ()
	{
	}

	void Update ()
	{
		// Only the world position is copied, and only while this object has children.
		if (this.transform.childCount > 0 && target != null) {
			transform.position = target.position;
		}
	}
}
