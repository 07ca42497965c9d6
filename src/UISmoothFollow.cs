/*
 * Moves this object toward the target's world position every frame; a higher damping catches up
 * faster.
 */
using UnityEngine;
 
public class UISmoothFollow : MonoBehaviour
{	
	public Transform target;
	public float damping = 5f;
	
	void Update()
	{
		var tp = target.TransformPoint(0,0,0);
		transform.position = Vector3.Lerp(transform.position, tp, Time.deltaTime * damping);
	}
}
