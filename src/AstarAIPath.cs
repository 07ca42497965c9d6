using UnityEngine;

/// <summary>
/// The position a character's path on the boutique grid leads to; null when it has none.
/// </summary>
public class AstarAIPath : MonoBehaviour
{
	public Vector3? TargetPosition;
}
